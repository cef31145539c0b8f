using System;
using Rhino.Runtime;

public static class Analytics
{
    public static void Send(string Category, string Action, string Label, uint Value)
    {
        // Each call builds a fresh Rhino.Runtime.Analytics, choosing "Windows" or "Mac" from
        // HostUtils.RunningOnWindows and passing the running Rhino version as text.
        Rhino.Runtime.Analytics analytics = new Rhino.Runtime.Analytics("UA-000000-00", "Rhino", HostUtils.RunningOnWindows?"Windows":"Mac", "WIP", Rhino.RhinoApp.Version.ToString());

        analytics.Send(Category, Action, Label, Value);
    }

    public static void Send(string Category, string Action, string Label) 
    {
        // Value defaults to 1.
        Send(Category, Action, Label, 1);
    }

    public static void Send(string Category, string Action) 
    {
        // Label defaults to null.
        Send(Category, Action, null, 1);
    }

	public static void Send(string Category) 
	{
		// Action and Label default to null, and every overload ends in the four-argument Send.
		Send(Category, null, null, 1);
	}

}
