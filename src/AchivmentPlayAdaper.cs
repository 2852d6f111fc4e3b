/*
 * Keeps a flag recording that achievement data was received: Connect starts loading, and the load
 * callback passes its result to WriteLocalVars, which sets InternetWasConnection.
 */
using UnityEngine;

internal class AchivmentPlayAdaper :StaticField<AchivmentPlayAdaper>
{
    internal bool InternetWasConnection;
    void Connect()
    {
        LoadGoogleAchivments();
    }

    void LoadGoogleAchivments()
    {
    }

    void OnLoadGoogleAchivments(object o)
    {
        WriteLocalVars(o);
    }

    void WriteLocalVars(object o)
    {
        InternetWasConnection = true;
    }

    internal void SetCompleted(LocalAchive localAchive)
    {
    }
}
