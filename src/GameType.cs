/// <summary>
/// 游戏难度,名字用来组成记录的键,如 "saolei1_Rage"
/// </summary>
public enum GameType
{
    Simple,
    Middle,
    Hard,
    NightMare,
    Rage
}
