// level tutorial steps: Config tutorial step, 0 at each level-up, +1 per level tutorial
public enum LevelFlagLv1 { STEP0 = 0, STEP1 = 1, STEP2 = 2 }
/// <summary>
/// Lv1 has three steps and Lv2 has two; each later level has only STEP0.
/// </summary>
public enum LevelFlagLv2 { STEP0 = 0, STEP1 = 1 }
public enum LevelFlagLv3 { STEP0 = 0 }
public enum LevelFlagLv4 { STEP0 = 0 }
public enum LevelFlagLv5 { STEP0 = 0 }
public enum LevelFlagLv6 { STEP0 = 0 }
public enum LevelFlagLv7 { STEP0 = 0 }
public enum LevelFlagLv8 { STEP0 = 0 }
public enum LevelFlagLv9 { STEP0 = 0 }
public enum LevelFlagLv10 { STEP0 = 0 }
public enum LevelFlagLv11 { STEP0 = 0 }
public enum LevelFlagLv12 { STEP0 = 0 }
/// <summary>
/// Levels 13, 15, 17 to 19, 22 to 24 and 26 to 29 have no enum of their own.
/// </summary>
public enum LevelFlagLv14 { STEP0 = 0 }
public enum LevelFlagLv16 { STEP0 = 0 }
public enum LevelFlagLv20 { STEP0 = 0 }
public enum LevelFlagLv21 { STEP0 = 0 }
public enum LevelFlagLv25 { STEP0 = 0 }
/// <summary>
/// Lv30 is the highest level given a step enum.
/// </summary>
public enum LevelFlagLv30 { STEP0 = 0 }
