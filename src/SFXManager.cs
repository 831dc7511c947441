using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the clip set for each SFXType on its AudioSource, by default at a slightly varied pitch.
/// </summary>
public class SFXManager : MonoBehaviour
{
    [SerializeField] private AudioSource _audioSource;
    [SerializeField] private AudioClip[] _clips;

    public void PlayEffect(SFXType type, float delay = 0, bool varyPitch = true)
    {
        StartCoroutine(Play(_clips[(int)type], delay, varyPitch));
    }

    private IEnumerator Play(AudioClip clip, float delay, bool varyPitch)
    {
        yield return new WaitForSeconds(delay);
        _audioSource.clip = clip;
        _audioSource.pitch = varyPitch ? Random.Range(.9f, 1.1f) : 1;
        _audioSource.Play();
    }
}
