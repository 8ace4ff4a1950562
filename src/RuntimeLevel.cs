using System;
using System.Collections.Generic;
using UnityEngine;

public class RuntimeLevel
{
    public event Action<LevelObject> LevelObjectCreatedHandler;
    public event Action<Vector2I, SpriteRenderer, bool> GroundObjectCreatedHandler;

    public RuntimeLevel(GameObject levelObjectsRoot, GameObject groundRoot) { }

    public LevelData LevelData { get; set; }

    public void Spawn(bool staticLevel) { }
    public void Clear(bool releaseLevelData) { }
    public List<LevelObject> GetObjects(int index) { return new List<LevelObject>(); }
    public List<LevelObject> GetObjects(int x, int y) { return new List<LevelObject>(); }
    public LevelObject GetObjectOfType(Vector2I position, LevelObjectData.Type type) { return null; }
    public LevelObject GetObjectOfType(Vector2I position, System.Type type) { return null; }
    public GameObject GetGround(int index) { return null; }
    public GameObject GetGround(Vector2I position) { return null; }
    public bool HasGround(Vector2I position) { return false; }
    public bool HasCollision(Vector2I position, LevelObjectData.Type type, bool ignorePlayers, bool noGroundIsCollision, LevelObject ignore) { return false; }
    public void SetObjectPosition(LevelObject levelObject, Vector2I position, bool add) { }
    public LevelObject FindObjectById(string id) { return null; }
}
