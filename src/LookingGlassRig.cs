/*
 * Swings a LookingGlass transform back and forth around its Y axis and tilts every Quilt capture
 * camera by the same angle, in edit mode too. Enabling or disabling the component switches the
 * helper Camera on or off. It also points the capture cameras at RenderTexture or clears their
 * target, and the tilt is reset to zero while disabled.
 */
using HoloPlay;
using UnityEngine;

[ExecuteInEditMode]
public class LookingGlassRig : MonoBehaviour
{
    public Transform LookingGlass;
    public Quilt Quilt;
    public bool InvertedAngle;
    public RenderTexture RenderTexture;
    public Camera Camera;

    void _setHorizontalAngle(float angle)
    {
        foreach (var capture in Quilt.captures)
        {
            capture.deltaHorizontalAngle = angle;
            capture.SetupCam();
            // Each capture gets the same angle and a fixed 120-degree field of view after its
            // camera is set up again.
            capture.Cam.fieldOfView = 120;
        }
    }

    void Update()
    {
        if (!this.LookingGlass)
        {
            return;
        }
        var angle = LookingGlass.eulerAngles;
        // The sine of elapsed seconds times 22.5 gives a swing between -22.5 and 22.5 degrees,
        // repeating about every 6.28 seconds.
        angle.y = (float) (System.Math.Sin(Time.time) * 22.5);
        LookingGlass.eulerAngles = angle;
        _updateCameraAngle();
    }

    void _updateCameraAngle()
    {
        if(!this.LookingGlass || !this.Quilt)
        {
            return;
        }

        var angleFactor = this.InvertedAngle ? -1 : 1;
        if(!this.isActiveAndEnabled)
        {
            // make sure render isn't angled when we're not rendering it
            angleFactor = 0;
        }
        // eulerAngles.y reads back in 0..360, so a swing of -10 degrees arrives here as 350. With
        // InvertedAngle it becomes -350.
        _setHorizontalAngle(this.LookingGlass.eulerAngles.y * angleFactor);
    }
    
    void _setupCameras()
    {
        this.Camera.enabled = this.isActiveAndEnabled;
        // The AudioListener on the helper Camera is turned off on every enable and disable.
        var audio = this.Camera.GetComponent<AudioListener>();
        if (audio)
        {
            audio.enabled = false;
        }
        if (!this.Quilt)
        {
            return;
        }
        foreach (var c in Quilt.captures)
        {
            if (!c || ! c.Cam)
            {
                continue;
            }
            // Captures that exist render into RenderTexture only while this component is active;
            // otherwise their target is cleared.
            c.Cam.targetTexture = this.isActiveAndEnabled ? this.RenderTexture : null;
        }
        _updateCameraAngle();
    }

    void Awake()
    {
        // Awake looks up the Quilt by name and replaces any value assigned in the Inspector. If it
        // is null, the Quilt-dependent steps are skipped later.
        this.Quilt = FindDefaultQuilt();
        if (this.Quilt == null)
        {
            Debug.LogWarning("Could not find default Quilt");
        }
    }
    
    public static Quilt FindDefaultQuilt()
    {
        // Returns null when no active GameObject is named exactly HoloPlay Capture.
        var rigObj = GameObject.Find("HoloPlay Capture");
        if (rigObj == null)
        {
            return null;
        }
        return rigObj.GetComponent<Quilt>();
    }

    void OnEnable()
    {
        _setupCameras();
    }

    void OnDisable()
    {
        _setupCameras();
    }
}
