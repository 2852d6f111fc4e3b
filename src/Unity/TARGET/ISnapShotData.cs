// Something whose state goes into a saved level snapshot (GameManager.SaveGame / LoadGame).
using System.Collections.Generic;

public interface ISnapShotData
{
    /// <summary>
    /// The list Save returns is what Load receives when the snapshot is read back.
    /// </summary>
    List<object> Save();
    void Load(List<object> loadLine);
    void Refresh();
}
