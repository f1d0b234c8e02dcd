/*
 * Lets any code switch off, and later restore, the behaviours under every live Pauser at once.
 * Each Pauser joins a shared static list on Start and leaves it on OnDestroy. Pause records and
 * disables the enabled MonoBehaviours in each hierarchy, and Resume re-enables exactly those.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Pauser : MonoBehaviour
{
    static List<Pauser> targets = new List<Pauser>();

    void Start()
    {
        // Entries of destroyed Pausers are dropped first, so Pause and Resume reach every live
        // Pauser.
        targets.RemoveAll(t => t == null);
        targets.Add(this);
    }
    void OnDestroy()
    {
        targets.Remove(this);
    }

    private Behaviour[] pauseBehavs;

    void OnPause()
    {
        // A second Pause without a Resume returns here, so the set recorded first stays intact.
        if (pauseBehavs != null) return;

        pauseBehavs = Array.FindAll(GetComponentsInChildren<MonoBehaviour>(), (MonoBehaviour obj) => obj.enabled);

        foreach (var behav in pauseBehavs)
            behav.enabled = false;
    }

    void OnResume()
    {
        if (pauseBehavs == null) return;

        foreach (var behav in pauseBehavs)
            behav.enabled = true;

        pauseBehavs = null;
    }

    public static void Pause()
    {
        foreach(var target in targets)
            target.OnPause();
    }
    public static void Resume()
    {
        foreach (var target in targets)
            target.OnResume();
    }
}
