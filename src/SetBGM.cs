/*
 * Gives the attached AudioSource the clip chosen for the active scene and exposes play and stop.
 */
using NAudio.Wave;
using UnityEngine;

public class SetBGM : MonoBehaviour
{
    private AudioSource audiosource;

    public void Awake()
    {
        audiosource = GetComponent<AudioSource>();
        
        AudioChange();
    }

    public void AudioChange()
    {
        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        // The build index is used as the slot number, so slot n in Selected_BGM is the scene at
        // build index n.
        var num = scene.buildIndex;

        audiosource.clip = Selected_BGM.SetAudioClip(num);

        if (audiosource.clip == null)
        {
            Debug.Log("Audio_null");
        }
    }


    public void AudioPlay()
    {
        audiosource.Play();
    }

    public void AudioStop()
    {
        audiosource.Stop();
    }
}
