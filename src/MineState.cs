/// <summary>
/// 地雷的显示状态
/// </summary>
public enum MineState
{
    SafeWithFlag,
    Explosion,
    Displayed
}
