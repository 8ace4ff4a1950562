using UnityEngine;

public class CoroutineManager : Singleton<CoroutineManager>
{
}
