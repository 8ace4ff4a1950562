using System;
using UnityEngine;

public class BatchRenderer : Singleton<BatchRenderer>
{
    [Serializable]
    public class BatchConfig
    {
        public enum BatchType { Ground, CrateChordLink }
    }

    public bool HasBatch(BatchConfig.BatchType type) { return false; }
    public BatchRendererBatch GetBatch(BatchConfig.BatchType type) { return null; }
    public void RemoveAll() { }
    public void SetVisible(bool visible) { }
    public void BuildMeshes() { }
}
