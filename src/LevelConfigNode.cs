using System;
using System.Collections.Generic;

/// <summary>
/// Root of the level config: every level, used or not, in play order.
/// </summary>
[Serializable]
public class LevelConfigNode {
    public List<Level> levels;
}
