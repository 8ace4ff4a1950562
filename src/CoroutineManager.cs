/// <summary>
/// A persistent object to run coroutines on, for code whose own object may be switched off or
/// unloaded before the coroutine ends.
/// </summary>
public class CoroutineManager : Singleton<CoroutineManager>
{
}
