/*
 * Standalone components are checked here, mostly built directly as GameObjects instead of through
 * game flow. The checks cover weighted cross-promo URL picks, event relay on the manager
 * component, the debug overlay's point and line lists, and the colour encoding of shine meshes on
 * level tiles and on a standalone image. They also cover the unlock lock's pulse, an arrow's bob
 * and the centring of panels. Private fields are read or set by name through Host.Get and
 * Host.Set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;

public class LibraryTests
{
    static LevelsPanelController Levels => UiManager.Instance.levelsPanel;

    static RectTransform UiObject(string name, params Type[] components)
    {
        // RectTransform goes first in the component list, so the object is created with one and
        // the cast below holds.
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        return (RectTransform)go.transform;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void G20_CrossPromoPicksUrlByWeight(bool interstitial) => Fresh.Run(() =>
    {
        var list = interstitial ? PMCrossPromoPlayableDataCollection.playableAds_inter : PMCrossPromoPlayableDataCollection.playableAds_video;
        Func<string> pick = interstitial ? PMCrossPromoPlayableDataCollection.getPlayableAdURL_inter : PMCrossPromoPlayableDataCollection.getPlayableAdURL_video;
        // With an empty list the pick returns an empty string.
        Assert.Equal("", pick());
        list.Add(new PMCrossPromoPlayableData { chance = 30, playableURL = "a" });
        list.Add(new PMCrossPromoPlayableData { chance = 50, playableURL = "b" });
        // 10000 picks, with each count divided by 100, give percentages. Trace: "a" takes the
        // first 30, "b" the next 50 (up to 80), and the last 20 return an empty string.
        var counts = Enumerable.Range(0, 10000).Select(_ => pick()).GroupBy(u => u).ToDictionary(g => g.Key, g => g.Count() / 100f);
        // Weights add up in list order; the 20 % left over picks nothing.
        Assert.Equal(3, counts.Count);
        Assert.InRange(counts["a"], 28f, 32f);
        Assert.InRange(counts["b"], 48f, 52f);
        Assert.InRange(counts[""], 18f, 22f);
    });

    [Fact]
    public void G20_YouAppiManagerRaisesEachEventToItsListeners() => Fresh.Run(() =>
    {
        var manager = new GameObject("YouAppi").AddComponent<YouAppiManager>();
        var events = typeof(YouAppiManager).GetEvents();
        // Ten public events must exist; each one is matched to a method by name below.
        Assert.Equal(10, events.Length);
        // With no listener a callback does nothing.
        foreach (var e in events) Method(e.Name).Invoke(manager, null);

        var raised = new List<string>();
        foreach (var e in events)
            for (int i = 0; i < 2; i++)
            {
                string tag = e.Name + i;
                // Two handlers per event, tagged with the event name plus 0 or 1, so the check can
                // tell which event fired and in what order.
                e.AddEventHandler(manager, (AdAction)(() => raised.Add(tag)));
            }
        foreach (var e in events)
        {
            raised.Clear();
            Method(e.Name).Invoke(manager, null);
            Assert.Equal(new[] { e.Name + 0, e.Name + 1 }, raised);
        }

        // Maps an event name to its method: uppercase the first letter and drop the trailing
        // "Event", so "xEvent" maps to "X". An event without a matching method makes GetMethod
        // return null, and the Invoke call then throws.
        static System.Reflection.MethodInfo Method(string eventName) =>
            typeof(YouAppiManager).GetMethod(char.ToUpper(eventName[0]) + eventName[1..^"Event".Length]);
    });

    [Fact]
    public void G20_DebugOverlayKeepsAndClearsPointsAndLines() => Fresh.Run(() =>
    {
        // Created before any overlay call, so the overlay binds to this object instead of making
        // its own.
        var existing = new GameObject("DebugOverlay");
        DebugOverlay.AddPoint(Vector3.one, Color.red);
        DebugOverlay.AddPoint(Vector3.zero, Color.white);
        DebugOverlay.AddLine(Vector3.zero, Vector3.up, Color.green);
        var overlay = DebugOverlay.Instance;
        // The overlay settles on the scene's object of that name.
        Assert.Same(existing, overlay.gameObject);
        List<T> Get<T>(string field) => Host.Get<List<T>>(overlay, field);
        Assert.Equal(new[] { Vector3.one, Vector3.zero }, Get<Vector3>("points"));
        Assert.Equal(new[] { Color.red, Color.white }, Get<Color>("pointColors"));
        Assert.Equal(new[] { Vector3.up }, Get<Vector3>("lineEnds"));

        // A frame runs between adding and clearing. ClearPoints must leave the single line alone,
        // and ClearLines then empties all three line lists.
        Host.Frame();
        DebugOverlay.ClearPoints();
        Assert.Empty(Get<Vector3>("points"));
        Assert.Empty(Get<Color>("pointColors"));
        Assert.Single(Get<Vector3>("lineStarts"));
        DebugOverlay.ClearLines();
        Assert.Empty(Get<Vector3>("lineStarts"));
        Assert.Empty(Get<Vector3>("lineEnds"));
        Assert.Empty(Get<Color>("lineColors"));
    });

    [Fact]
    public void G20_LevelTilesBuildShineMeshesOnThreeCrownLevels() => Fresh.Run(() =>
    {
        // Levels 0 and 1 are unlocked, and only level 0 has three crowns.
        Play.Seed(() =>
        {
            DataManager.SetString(DataManager.DataKey.UnlockedLevels, "11".PadRight(108, '0'), true);
            DataManager.SetString(DataManager.DataKey.CrownsCompleted, "3".PadRight(108, '0'), true);
        });
        Play.Lines("press MenuButton");
        var tiles = Levels.ActivePanel.GetComponentsInChildren<LevelTile>();
        var image = tiles[0].GetComponentInChildren<BlinkImage>();
        var mesh = image.BlinkMesh;
        Rect r = image.rectTransform.rect;
        Assert.Equal(4, mesh.vertexCount);
        // Direction 0: red runs 0..1 left to right, green is the width, blue runs 0..1 bottom to top; alpha stays the image's.
        for (int i = 0; i < 4; i++)
        {
            Vector3 v = mesh.vertices[i];
            Color c = mesh.colors[i];
            // Red and blue are the vertex position normalized across the rect's width and height.
            Assert.Equal((v.x - r.x) / r.width, c.r, 3);
            Assert.Equal(0.2f, c.g, 3);
            Assert.Equal((v.y - r.y) / r.height, c.b, 3);
            Assert.Equal(image.color.a, c.a, 3);
        }
        // The tile's shine overlay redraws that mesh; only a three-crown tile shows it.
        var blink = tiles[0].GetComponentInChildren<Blink>();
        Assert.Equal(mesh.vertices, blink.LastMesh.vertices);
        Assert.Equal(mesh.colors, blink.LastMesh.colors);
        Assert.Equal(mesh.triangles, blink.LastMesh.triangles);
        // Tile 1 (level 1, no crowns) has no shine overlay.
        Assert.Null(tiles[1].GetComponentInChildren<Blink>());
    });

    [Theory]
    [InlineData(0f, true)]
    [InlineData(90f, false)]
    public void G20_OnlyBlinkImageCarriesShineInItsOwnMesh(float direction, bool scaled) => Fresh.Run(() =>
    {
        var rt = UiObject("Shine", typeof(OnlyBlinkImage));
        // A 200 × 50 rect with the default centre pivot, so x spans -100 to 100 and y spans -25 to
        // 25.
        rt.sizeDelta = new Vector2(200f, 50f);
        var image = rt.GetComponent<OnlyBlinkImage>();
        image.BlinkDirection = direction;
        image.ScaleBlinkWithSize = scaled;
        image.SlopeSmoothing = 0.5f;
        image.color = new Color(1f, 1f, 1f, 0.7f);
        Host.Frame();
        var mesh = image.LastMesh;
        Assert.Equal(4, mesh.vertexCount);
        for (int i = 0; i < 4; i++)
        {
            Vector3 v = mesh.vertices[i];
            Color c = mesh.colors[i];
            // Red: 0..1 along the direction; green: the width, per 100 units of span when not scaled; blue: the smoothing.
            Assert.Equal(direction == 0f ? (v.x + 100f) / 200f : (v.y + 25f) / 50f, c.r, 3);
            // Trace: at direction 0, scaled, green is 0.2. At 90° unscaled the span is the 50-unit
            // height, so 0.2 / 50 × 100 = 0.4.
            Assert.Equal(scaled ? 0.2f : 0.2f / 50f * 100f, c.g, 3);
            Assert.Equal(0.5f, c.b, 3);
            Assert.Equal(0.7f, c.a, 3);
        }
        Assert.Equal(mesh.colors, image.BlinkMesh.colors);
    });

    [Fact]
    public void G20_UnlockableChapterLockPulsesAndSettlesWhenDisabled() => Fresh.Run(() =>
    {
        // 15 crowns make chapter 1 affordable, so its lock's pulse is enabled.
        Play.Seed(() => DataManager.SetInt(DataManager.DataKey.CrownsAmount, 15, true));
        Play.Lines("press MenuButton", "press RightArrowButton");
        var pulse = Levels.ActivePanel.unlockPanel.GetComponentInChildren<PulseEffect>();
        Assert.True(pulse.enabled);
        float min = float.MaxValue, max = float.MinValue;
        // 130 frames are sampled so that at least one whole 2 s cycle is covered.
        for (int i = 0; i < 130; i++)
        {
            Host.Frame();
            min = Mathf.Min(min, pulse.transform.localScale.x);
            max = Mathf.Max(max, pulse.transform.localScale.x);
        }
        // Amplitude 0.1 in total around the scale it had when enabled: 0.95 to 1.05 over the 2 s cycle.
        Assert.Equal(0.95f, min, 2);
        Assert.Equal(1.05f, max, 2);
        // Disabling resets the scale to exactly one.
        pulse.enabled = false;
        Assert.Equal(Vector3.one, pulse.transform.localScale);
    });

    [Fact]
    public void G20_ArrowEffectBobsAroundItsPlaceAndReturns() => Fresh.Run(() =>
    {
        var rt = UiObject("Arrow");
        rt.anchoredPosition = new Vector2(10f, 20f);
        // The component is added while the object is inactive, so the amplitude is set before the
        // object is enabled and the bob starts.
        rt.gameObject.SetActive(false);
        var arrow = rt.gameObject.AddComponent<ArrowEffect>();
        Host.Set(arrow, "amplitude", 10f);
        rt.gameObject.SetActive(true);
        Host.RunSeconds(0.5f);
        // With amplitude 10 around y = 20, the bob peaks at 25 after 0.5 s and bottoms at 15 one
        // second later; x never changes.
        Assert.Equal(25f, rt.anchoredPosition.y, 1);
        Host.RunSeconds(1f);
        Assert.Equal(15f, rt.anchoredPosition.y, 1);
        Assert.Equal(10f, rt.anchoredPosition.x);
        // Disabling puts the arrow back at its starting position.
        arrow.enabled = false;
        Assert.Equal(new Vector2(10f, 20f), rt.anchoredPosition);
    });

    [Fact]
    public void G20_UiPanelsParentCentresItsPanelsAtStart() => Fresh.Run(() =>
    {
        var parent = UiObject("Panels");
        for (int i = 0; i < 3; i++)
        {
            var child = UiObject("Panel" + i);
            child.SetParent(parent, false);
            // The children are spaced 1080 apart at y = -500; one frame after the component is
            // added, each sits at the origin.
            child.anchoredPosition = new Vector2(1080f * i, -500f);
        }
        parent.gameObject.AddComponent<UiPanelsParent>();
        Host.Frame();
        foreach (RectTransform child in parent) Assert.Equal(Vector2.zero, child.anchoredPosition);
    });
}
