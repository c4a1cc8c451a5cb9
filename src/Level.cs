/*
 * Serializable level data: blocks, paths, move limits for one and two crowns, colours and
 * background settings. The constructors set the colours and the background either from their
 * arguments or from fixed defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Level {
    public string name;
    public int movesForCrown;
    public int movesForTwoCrowns;
    public List<SerializableBlock> blocks;
    public List<Path> paths;
    public BackgroundParameters backgroundParameters;
    public Color blockColor;
    public Color shadowTintColor;
    public bool isUsed = true;

    /// <summary>
    /// The name, the crown move limits and the paths keep their default values here.
    /// </summary>
    public Level(List<SerializableBlock> blocks, Color blockColor, Color shadowTintColor,
        BackgroundParameters backgroundParameters) {
        this.blocks = blocks;
        this.blockColor = blockColor;
        this.shadowTintColor = shadowTintColor;
        this.backgroundParameters = backgroundParameters;
    }

    /// <summary>
    /// All three background colours end up the same, because middleColor is given the value already
    /// used for the other two.
    /// </summary>
    public Level(List<SerializableBlock> blocks) {
        this.blocks = blocks;
        blockColor = new Color(0.16f, 0.91f, 0.95f);
        shadowTintColor = Color.black;
        backgroundParameters = new BackgroundParameters {middleColor = new Color(0.54f, 0.22f, 0.93f)};
    }

    /// <summary>
    /// Leaves blocks, paths and backgroundParameters null; isUsed still starts as true.
    /// </summary>
    public Level() { }

    [Serializable]
    public class BackgroundParameters {
        public Background.BackgroundType type;
        public Color topColor = new Color(0.54f, 0.22f, 0.93f);
        public Color middleColor = new Color(0.54f, 0.22f, 0.93f);
        public Color bottomColor = new Color(0.54f, 0.22f, 0.93f);
        public float topGradientSize = 0.5f;
        public float bottomGradientSize = 0.5f;
        public float lightStrength = 0.1f;

        /// <summary>
        /// Copies every field by assignment, and Color is a struct, so the colour values are copied
        /// rather than shared.
        /// </summary>
        public void Copy(BackgroundParameters from) {
            type = from.type;
            topColor = from.topColor;
            middleColor = from.middleColor;
            bottomColor = from.bottomColor;
            topGradientSize = from.topGradientSize;
            bottomGradientSize = from.bottomGradientSize;
            lightStrength = from.lightStrength;
        }
    }


    [Serializable]
    public class Path {
        public List<Vector3> points;
    }
}
