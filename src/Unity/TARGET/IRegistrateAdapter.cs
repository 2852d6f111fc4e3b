// Where pooled clones are parented and registered (a game, or the editor's map cache).
using UnityEngine;

internal interface IRegistrateAdapter
{
    /// <summary>
    /// Pooled clones are parented under this transform; RegistrateObject and RegistrateEntity
    /// record them.
    /// </summary>
    Transform TransformPoolParent { get; }
    float cellScale { get; set; }
    void RegistrateObject(GameObject e);
    void RegistrateEntity(Entity e);
}
