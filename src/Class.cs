/// <summary>
///讀檔後存下的的其中一個職業類別
/// 不可偷偷修改，可直接存取
/// </summary>
public class Class
{
/// <summary>
/// Holds no data; only a parameterless constructor is defined.
/// </summary>
public Class(){}
}
