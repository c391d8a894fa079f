// Stand-in for Ultimate Mobile's UM_ShareUtility, not the real plug-in: nothing is posted anywhere;
// ShareMedia records what was shared in Shared (the picture by its size, since the caller destroys it).
using System.Collections.Generic;
using UnityEngine;

public static class UM_ShareUtility
{
    public class Share
    {
        public string Caption, Message;
        public int Width, Height;
    }

    public static readonly List<Share> Shared = new List<Share>();

    public static void ShareMedia(string caption, string message, Texture2D texture)
    {
        Shared.Add(new Share { Caption = caption, Message = message, Width = texture.width, Height = texture.height });
    }
}
