// Stand-in for Ultimate Mobile's Facebook wrapper (SPFacebook, FB_AppRequestResult), not the real
// plug-in: the game only unsubscribes from the app-request event, which nothing raises here.
using System;
using System.Collections.Generic;

public class SPFacebook
{
    public static event Action<FB_AppRequestResult> OnAppRequestCompleteAction = delegate { };
}

public class FB_AppRequestResult
{
    public bool IsSucceeded;
    public string ReuqestId;
    public List<string> Recipients = new List<string>();
}
