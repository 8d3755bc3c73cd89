/// <summary>
/// 一个难度的记录:名字和成绩(经典模式为百分之一秒,狂奔模式为行数)
/// </summary>
public class Player
{
    public string Name;
    public int Score;
}
