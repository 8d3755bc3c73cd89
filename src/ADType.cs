/// <summary>
/// 横幅广告的位置
/// </summary>
public static class ADType
{
    public const int Home = 1;
    public const int Game = 2;
}
