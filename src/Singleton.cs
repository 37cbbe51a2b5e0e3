/// <summary>
/// One shared instance of T, made on the first call.
/// </summary>
public class Singleton<T> where T : new()
{
    private static T _instance;

    public static T Instance()
    {
        if (_instance == null)
        {
            _instance = new T();
        }
        return _instance;
    }
}
