using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws the static sprites of a level in a few batches instead of one by one. Level objects add
/// their sprites to the batch of their type while the level spawns; BuildMeshes then locks the
/// batches in until RemoveAll. It is enabled only while a level is loaded for play: level objects
/// spawned in the menus and the level editor draw themselves. Nothing is drawn in this build: each
/// batch keeps its sprites with their visibility, colour and placement as of the build or the last
/// refresh.
/// </summary>
public class BatchRenderer : Singleton<BatchRenderer>
{
    /// <summary>
    /// The settings of one batch.
    /// </summary>
    [Serializable]
    public class BatchConfig
    {
        /// <summary>
        /// Which batch a sprite joins. None is never batched: such objects draw themselves.
        /// </summary>
        public enum BatchType
        {
            Ground,
            CrateChordLink,
            Crate,
            Target,
            BeatTarget,
            Beat,
            Arm,
            None,
        }

        [SerializeField] private BatchType m_type;

        internal BatchType Type { get { return m_type; } }

        internal BatchConfig(BatchType type)
        {
            m_type = type;
        }

        // For serialization.
        private BatchConfig()
        {
        }
    }

    [SerializeField] private BatchConfig[] m_batchConfigs;  // The batches; empty means one per type.

    private Dictionary<BatchConfig.BatchType, BatchRendererBatch> m_batches;
    private bool m_visible;

    /// <summary>
    /// True when sprites of the type are batched.
    /// </summary>
    public bool HasBatch(BatchConfig.BatchType type)
    {
        return m_batches.ContainsKey(type);
    }

    /// <summary>
    /// The batch of the type. Batches live as long as the renderer, so callers may keep them.
    /// </summary>
    public BatchRendererBatch GetBatch(BatchConfig.BatchType type)
    {
        BatchRendererBatch batch;
        m_batches.TryGetValue(type, out batch);
        Debug.Assert(batch != null);
        return batch;
    }

    /// <summary>
    /// Empties every batch and unlocks them for a new level.
    /// </summary>
    public void RemoveAll()
    {
        foreach (BatchRendererBatch batch in m_batches.Values)
        {
            batch.RemoveAll();
        }
    }

    /// <summary>
    /// Shows or hides all the batches at once.
    /// </summary>
    public void SetVisible(bool visible)
    {
        m_visible = visible;
    }

    /// <summary>
    /// Builds every batch from the sprites added so far, as placed now. No sprite can join until
    /// RemoveAll.
    /// </summary>
    public void BuildMeshes()
    {
        foreach (BatchRendererBatch batch in m_batches.Values)
        {
            batch.BuildMesh();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        if (m_batchConfigs == null || m_batchConfigs.Length == 0)
        {
            BatchConfig.BatchType[] types = (BatchConfig.BatchType[])Enum.GetValues(typeof(BatchConfig.BatchType));
            List<BatchConfig> configs = new List<BatchConfig>();
            for (int i = 0; i < types.Length; ++i)
            {
                if (types[i] != BatchConfig.BatchType.None)
                {
                    configs.Add(new BatchConfig(types[i]));
                }
            }
            m_batchConfigs = configs.ToArray();
        }

        m_batches = new Dictionary<BatchConfig.BatchType, BatchRendererBatch>();
        for (int i = 0; i < m_batchConfigs.Length; ++i)
        {
            BatchConfig config = m_batchConfigs[i];
            Debug.Assert(!m_batches.ContainsKey(config.Type));
            m_batches[config.Type] = new BatchRendererBatch();
        }

        EventManager eventManager = Singleton<EventManager>.Instance;
        eventManager.RegisterEventCallback(EventManager.Event.LoadLevel, OnLoadLevel);
        eventManager.RegisterEventCallback(EventManager.Event.ReturnToMainMenu, OnReturnToMainMenu);

        // No level is loaded yet.
        enabled = false;
    }

    protected override void OnDestroy()
    {
        EventManager eventManager = Singleton<EventManager>.Instance;
        if (eventManager != null)
        {
            eventManager.DeregisterEventCallback(EventManager.Event.LoadLevel, OnLoadLevel);
            eventManager.DeregisterEventCallback(EventManager.Event.ReturnToMainMenu, OnReturnToMainMenu);
        }

        base.OnDestroy();
    }

    private void OnLoadLevel(object userdata)
    {
        enabled = true;
    }

    private void OnReturnToMainMenu(object userdata)
    {
        enabled = false;
    }
}
