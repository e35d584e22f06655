using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;

/// <summary>
/// Starts the demo: plays the scenes in order, each until its timeline ends, then quits. Lives on
/// the boot object beside KeyboardControlBehavior, StatisticsBehavior and ScreenshotBehavior.
/// </summary>
public class DemoBehavior : MonoBehaviour, KeyboardControlBehavior.IKeyboardControllable, ScreenshotBehavior.ITimeController
{
    public string[] SceneNames;

    private ITwoWayEnumerator<string> _scenes;
    private PlayableDirector _director;
    private TimelineClip _syncClip;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _scenes = new TwoWayEnumerator<string>(SceneNames);
        GetComponent<KeyboardControlBehavior>().KeyboardControllable = this;
        GetComponent<ScreenshotBehavior>().TimeController = this;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void Start()
    {
        GotoNextScene();
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        GetComponent<StatisticsBehavior>().AnnounceCurrentScene(scene.name);
        _director = FindObjectOfType<PlayableDirector>();
        _syncClip = _director.GetSyncClip();
        // While capturing, time only moves by StepTime, one frame of Config.captureFPS at a time.
        if (Config.capture)
        {
            _director.timeUpdateMode = DirectorUpdateMode.Manual;
        }
        _director.Play();
        _director.Evaluate();
        GetComponent<ScreenshotBehavior>().AutofillRenderCamera();
    }

    private void Update()
    {
        if (_director && _director.time >= _director.duration)
        {
            GotoNextScene();
        }
    }

    /// <summary>
    /// The soundtrack time: the timeline's time plus where its sync clip starts in the soundtrack.
    /// </summary>
    public double Time
    {
        get { return _director.time + (_syncClip == null ? 0 : _syncClip.GetAbsoluteStartTime()); }
    }

    public void StepTime()
    {
        _director.time += 1.0 / Config.captureFPS;
        _director.Evaluate();
    }

    public void GotoNextScene()
    {
        if (_scenes.MoveNext())
        {
            SceneManager.LoadScene(_scenes.Current);
        }
        else
        {
            QuitApplication();
        }
    }

    public void GotoPrevScene()
    {
        if (_scenes.MovePrevious())
        {
            SceneManager.LoadScene(_scenes.Current);
        }
    }

    public void QuitApplication()
    {
        GetComponent<StatisticsBehavior>().DumpAllStats();
        Application.Quit();
    }
}
