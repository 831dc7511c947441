using System;
using System.Collections.Generic;

/// <summary>
/// Every save slot, by slot number: what savedata.dat holds.
/// </summary>
[Serializable]
public class SaveDatas
{
    public Dictionary<int, SaveData> Datas;

    public SaveDatas(Dictionary<int, SaveData> datas)
    {
        Datas = datas;
    }
}
