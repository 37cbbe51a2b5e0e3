// Stand-in for the NGUI user-interface package: its widgets are components holding only the
// members that the project uses; nothing is laid out or drawn.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text { get; set; }
}

public class UIRoot : MonoBehaviour
{
    public int maximumHeight = 1536;
}

public class UITexture : MonoBehaviour
{
}

public class UISprite : MonoBehaviour
{
}
