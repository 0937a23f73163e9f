using UnityEngine;

/// <summary>
/// Plays one of its clips after a delay (the game-over sounds: 0 lost, 1 drawn, 2 won).
/// </summary>
public class SoundPanelFx : MonoBehaviour
{
    public AudioSource source;
    public AudioClip[] clips;

    int pending = -1;
    float delay_left;

    public void RunFx(int id, float delay)
    {
        pending = id;
        delay_left = delay;
    }

    public void Cancel()
    {
        pending = -1;
        if (source != null) source.Stop();
    }

    void Update()
    {
        if (pending < 0) return;
        delay_left -= Time.deltaTime;
        if (delay_left > 0) return;
        if (source != null && clips != null && pending < clips.Length && clips[pending] != null)
            source.PlayOneShot(clips[pending], SessionManager.pref_soundVolume);
        pending = -1;
    }
}
