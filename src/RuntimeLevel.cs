using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The spawned, live form of one LevelData: the level objects of every grid cell, the ground of
/// every cell and an id lookup. It never changes the LevelData, so a reset can always respawn the
/// level as it was authored. Cells are indexed x + y * 16, with row 0 at the top.
/// </summary>
public class RuntimeLevel
{
    private const int GridSize = LevelData.X_SIZE;
    private const int NumGridCells = LevelData.X_SIZE * LevelData.Y_SIZE;

    private GameObject m_levelObjectsRoot;  // Parent of the spawned level objects.
    private GameObject m_groundRoot;        // Parent of the spawned ground (may be the same object).
    private LevelData m_levelData;

    private List<LevelObject>[] m_objects;  // One list per cell, in insertion order; never null.
    private GameObject[] m_grounds;         // The ground of each cell, or null.
    private Dictionary<string, LevelObject> m_objectsById;

    // Returned for cells off the grid so callers can always iterate.
    private static readonly List<LevelObject> s_noObjects = new List<LevelObject>();

    /// <summary>
    /// Raised for each level object once it has spawned (before OnPostSpawn).
    /// </summary>
    public event Action<LevelObject> LevelObjectCreatedHandler;

    /// <summary>
    /// Raised for each ground cell once it has spawned, with its sprite and whether the data has
    /// it enabled.
    /// </summary>
    public event Action<Vector2I, SpriteRenderer, bool> GroundObjectCreatedHandler;

    public RuntimeLevel(GameObject levelObjectsRoot, GameObject groundRoot)
    {
        m_levelObjectsRoot = levelObjectsRoot;
        m_groundRoot = groundRoot;

        m_objects = new List<LevelObject>[NumGridCells];
        for (int i = 0; i < NumGridCells; ++i)
        {
            m_objects[i] = new List<LevelObject>();
        }
        m_grounds = new GameObject[NumGridCells];
        m_objectsById = new Dictionary<string, LevelObject>();
    }

    /// <summary>
    /// The level data this level spawns from. Setting it follows the data's removals (editor
    /// deletions) and stops following the previous data; it does not spawn anything.
    /// </summary>
    public LevelData LevelData
    {
        get { return m_levelData; }
        set
        {
            if (m_levelData != null)
            {
                m_levelData.ObjectsRemovedHandler -= OnObjectsRemoved;
                m_levelData.GroundRemovedHandler -= OnGroundRemoved;
            }

            m_levelData = value;

            if (m_levelData != null)
            {
                m_levelData.ObjectsRemovedHandler += OnObjectsRemoved;
                m_levelData.GroundRemovedHandler += OnGroundRemoved;
            }
        }
    }

    /// <summary>
    /// Spawns the ground and level objects of every cell of the level data, then lets every object
    /// finish its setup (chords and pivot attachments look each other up by id). With buildMeshes,
    /// the batch renderer is also built and shown, since no intro follows to do it.
    /// </summary>
    public void Spawn(bool buildMeshes)
    {
        if (m_levelData == null)
        {
            return;
        }

        List<LevelObject> spawned = new List<LevelObject>();

        // Built-in levels do not store the object positions, so the cell gives the position.
        for (int y = 0; y < LevelData.Y_SIZE; ++y)
        {
            for (int x = 0; x < LevelData.X_SIZE; ++x)
            {
                List<LevelObjectData> cell = m_levelData.GetLevelObjects(x, y);
                if (cell == null)
                {
                    continue;
                }

                Vector2I position = new Vector2I(x, y);
                for (int i = 0; i < cell.Count; ++i)
                {
                    LevelObjectData data = cell[i];
                    switch (data.ObjectType)
                    {
                        case LevelObjectData.Type.Ground:
                            SpawnGround(position, data);
                            break;
                        case LevelObjectData.Type.Empty:
                        case LevelObjectData.Type.Level:
                        case LevelObjectData.Type.None:
                            break;
                        default:
                            spawned.Add(SpawnObject(position, data));
                            break;
                    }
                }
            }
        }

        for (int i = 0; i < spawned.Count; ++i)
        {
            spawned[i].OnPostSpawn();
        }

        if (buildMeshes)
        {
            for (int i = 0; i < spawned.Count; ++i)
            {
                spawned[i].OnPreBuildMeshes();
            }

            BatchRenderer batchRenderer = BatchRenderer.Instance;
            batchRenderer.BuildMeshes();
            batchRenderer.SetVisible(true);
        }
    }

    /// <summary>
    /// Destroys everything spawned and empties the cells; the level data is kept so the level can
    /// be spawned again. With immediate (the editor, which respawns into the same root at once) the
    /// objects go now rather than at the end of the frame.
    /// </summary>
    public void Clear(bool immediate)
    {
        // Everything spawned lives under the two roots; attachments a pivot took under itself are
        // destroyed with it.
        DestroyChildren(m_levelObjectsRoot, immediate);
        if (m_groundRoot != m_levelObjectsRoot)
        {
            DestroyChildren(m_groundRoot, immediate);
        }

        for (int i = 0; i < NumGridCells; ++i)
        {
            m_objects[i].Clear();
            m_grounds[i] = null;
        }
        m_objectsById.Clear();
    }

    /// <summary>
    /// The objects of cell index (x + y * 16), in the order they were added. Do not modify it.
    /// </summary>
    public List<LevelObject> GetObjects(int index)
    {
        if (index < 0 || index >= NumGridCells)
        {
            return s_noObjects;
        }
        return m_objects[index];
    }

    public List<LevelObject> GetObjects(int x, int y)
    {
        if (!IsOnGrid(x, y))
        {
            return s_noObjects;
        }
        return m_objects[x + y * GridSize];
    }

    /// <summary>
    /// The first object of the given type in the cell, or null (also off the grid).
    /// </summary>
    public LevelObject GetObjectOfType(Vector2I position, LevelObjectData.Type type)
    {
        List<LevelObject> objects = GetObjects(position.x, position.y);
        for (int i = 0; i < objects.Count; ++i)
        {
            if (objects[i].ObjectType == type)
            {
                return objects[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The first object in the cell that is a type (or derives from it), or null.
    /// </summary>
    public LevelObject GetObjectOfType(Vector2I position, System.Type type)
    {
        List<LevelObject> objects = GetObjects(position.x, position.y);
        for (int i = 0; i < objects.Count; ++i)
        {
            if (type.IsInstanceOfType(objects[i]))
            {
                return objects[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The ground object of cell index, active or not, or null.
    /// </summary>
    public GameObject GetGround(int index)
    {
        if (index < 0 || index >= NumGridCells)
        {
            return null;
        }
        return m_grounds[index];
    }

    public GameObject GetGround(Vector2I position)
    {
        if (!IsOnGrid(position.x, position.y))
        {
            return null;
        }
        return m_grounds[position.x + position.y * GridSize];
    }

    /// <summary>
    /// True when the cell has ground, even ground that is hidden until revealed.
    /// </summary>
    public bool HasGround(Vector2I position)
    {
        return GetGround(position) != null;
    }

    /// <summary>
    /// True when something blocks the cell: off the grid, no (visible) ground when
    /// noGroundIsCollision, or an active colliding object of the type (None = any type) other than
    /// ignore. Players do not count when ignorePlayers.
    /// </summary>
    public bool HasCollision(Vector2I position, LevelObjectData.Type type, bool ignorePlayers, bool noGroundIsCollision, LevelObject ignore)
    {
        if (!IsOnGrid(position.x, position.y))
        {
            return true;
        }

        // There are no walls: a cell without ground is the wall.
        if (noGroundIsCollision)
        {
            GameObject ground = GetGround(position);
            if (ground == null || !ground.activeSelf)
            {
                return true;
            }
        }

        List<LevelObject> objects = GetObjects(position.x, position.y);
        for (int i = 0; i < objects.Count; ++i)
        {
            LevelObject obj = objects[i];
            // Hidden objects (not yet revealed) do not block.
            if (obj == ignore || !obj.gameObject.activeSelf)
            {
                continue;
            }
            if (ignorePlayers && obj.ObjectType == LevelObjectData.Type.Player)
            {
                continue;
            }
            if ((type == LevelObjectData.Type.None || obj.ObjectType == type) && obj.IsCollision)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Puts a level object in a cell and sets its Position. With add the object is new to the level
    /// (registered by id); otherwise it moves from the cell of its current Position.
    /// </summary>
    public void SetObjectPosition(LevelObject levelObject, Vector2I position, bool add)
    {
        Debug.Assert(IsOnGrid(position.x, position.y));

        if (add)
        {
            m_objectsById[levelObject.Data.Id] = levelObject;
        }
        else
        {
            Vector2I from = levelObject.Position;
            bool removed = m_objects[from.x + from.y * GridSize].Remove(levelObject);
            Debug.Assert(removed);
        }

        levelObject.Position = position;
        m_objects[position.x + position.y * GridSize].Add(levelObject);
    }

    /// <summary>
    /// The spawned object with the data id, or null.
    /// </summary>
    public LevelObject FindObjectById(string id)
    {
        LevelObject levelObject;
        if (id != null && m_objectsById.TryGetValue(id, out levelObject))
        {
            return levelObject;
        }
        return null;
    }

    private static bool IsOnGrid(int x, int y)
    {
        return x >= 0 && x < LevelData.X_SIZE && y >= 0 && y < LevelData.Y_SIZE;
    }

    private void SpawnGround(Vector2I position, LevelObjectData data)
    {
        GameObject prefab = LevelObjectDataHelper.GetPrefab(LevelObjectData.Type.Ground);
        Debug.Assert(prefab != null);

        Transform root = m_groundRoot.transform;
        GameObject ground = UnityEngine.Object.Instantiate(prefab, position.ToWorld(root.position.z), Quaternion.identity);
        ground.transform.parent = root;
        ground.name = LevelObjectData.Type.Ground.ToString();

        SpriteRenderer spriteRenderer = ground.GetComponent<SpriteRenderer>();
        spriteRenderer.color = PackManager.Instance.CurrentColourSet.GroundColour;

        m_grounds[position.x + position.y * GridSize] = ground;

        Action<Vector2I, SpriteRenderer, bool> handler = GroundObjectCreatedHandler;
        if (handler != null)
        {
            handler(position, spriteRenderer, data.Enabled);
        }
    }

    private LevelObject SpawnObject(Vector2I position, LevelObjectData data)
    {
        GameObject prefab = LevelObjectDataHelper.GetPrefab(data.ObjectType);
        Debug.Assert(prefab != null);

        Transform root = m_levelObjectsRoot.transform;
        GameObject go = UnityEngine.Object.Instantiate(prefab, position.ToWorld(root.position.z), Quaternion.identity);
        go.transform.parent = root;
        go.name = data.ObjectType.ToString();

        // Crates and players sit on a child of the instantiated root.
        LevelObject levelObject = go.GetComponentInChildren<LevelObject>();
        Debug.Assert(levelObject != null);

        // Spawn registers the object through SetObjectPosition.
        levelObject.Spawn(data, go, position.x, position.y, this);

        Action<LevelObject> handler = LevelObjectCreatedHandler;
        if (handler != null)
        {
            handler(levelObject);
        }
        return levelObject;
    }

    private static void DestroyChildren(GameObject root, bool immediate)
    {
        Transform transform = root.transform;
        for (int i = transform.childCount - 1; i >= 0; --i)
        {
            GameObject child = transform.GetChild(i).gameObject;
            if (immediate)
            {
                UnityEngine.Object.DestroyImmediate(child);
            }
            else
            {
                UnityEngine.Object.Destroy(child);
            }
        }
    }

    private static bool IsUnder(Transform transform, Transform ancestor)
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            if (t == ancestor)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The editor removed objects from the data: they leave the cells first (neighbours look the
    /// grid up while they tidy), then hear about it, then go.
    /// </summary>
    private void OnObjectsRemoved(List<string> ids)
    {
        for (int i = 0; i < ids.Count; ++i)
        {
            LevelObject levelObject = FindObjectById(ids[i]);
            if (levelObject == null)
            {
                continue;
            }

            Vector2I position = levelObject.Position;
            m_objects[position.x + position.y * GridSize].Remove(levelObject);
            m_objectsById.Remove(ids[i]);

            levelObject.OnPreDestroy();

            // A pivot attachment lives under its pivot, away from its own root.
            UnityEngine.Object.Destroy(levelObject.Root);
            if (!IsUnder(levelObject.transform, levelObject.Root.transform))
            {
                UnityEngine.Object.Destroy(levelObject.gameObject);
            }
        }
    }

    private void OnGroundRemoved(Vector2I position)
    {
        int index = position.x + position.y * GridSize;
        if (m_grounds[index] != null)
        {
            UnityEngine.Object.Destroy(m_grounds[index]);
            m_grounds[index] = null;
        }
    }
}
