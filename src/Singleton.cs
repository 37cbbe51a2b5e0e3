/// <summary>
/// One shared instance of T, made on the first call.
/// </summary>
public class Singleton<T> where T : new()
{
    private static T s_instance;

    public static T Instance()
    {
        if (s_instance == null)
        {
            s_instance = new T();
        }
        return s_instance;
    }
}
