using UnityEngine;

/// <summary>
/// The camera over the board: straight down in 2D, orbiting at a slant in 3D; seen from white's
/// side (viewside 0) or black's (1), with a short intro as the game opens and a slow turn (demo)
/// behind the menus.
/// </summary>
public class DragMouseOrbit : MonoBehaviour
{
    public PlayMenuManager playMenuManager;
    public bool drag_enabled;
    public int viewside_current;
    public bool camera_intro;

    public float intro_time = 1.5f;
    public float demo_speed = 10f;
    public float distance = 12f;
    public float pitch_default = 55f;

    Camera cam;
    float yaw;
    float pitch;
    float intro_timer;
    bool demo;
    float yaw_before_demo;

    void Awake()
    {
        cam = GetComponent<Camera>();
        camera_intro = true;
        SetViewSide();
        ResetView();
    }

    void Update()
    {
        if (camera_intro)
        {
            intro_timer += Time.deltaTime;
            if (intro_timer >= intro_time) camera_intro = false;
        }
        if (demo) yaw += demo_speed * Time.deltaTime;
        Place();
    }

    // The player at this screen sees the board from the own side; two players from white's.
    void SetViewSide()
    {
        viewside_current = (SessionManager.GetGameMode() != SessionManager.GameMode.TwoP && SessionManager.GetSide() == SessionManager.BLACK) ? 1 : 0;
    }

    void Place()
    {
        bool mode_3d = SessionManager.pref_cam_3dMode == 1;
        bool portrait = SessionManager.pref_cam_portraitMode == 1;
        cam.orthographic = !mode_3d;
        if (!mode_3d)
        {
            cam.orthographicSize = portrait ? playMenuManager.cam_2d_size_portrait : playMenuManager.cam_2d_size_lanscape;
            transform.position = new Vector3(0f, distance, 0f);
            transform.localEulerAngles = new Vector3(90f, yaw, 0f);
            return;
        }
        // The intro comes in from twice the distance.
        float d = distance * (camera_intro ? 2f - Mathf.Clamp01(intro_timer / intro_time) : 1f);
        float offset = portrait ? playMenuManager.cam_3d_offset_portrait : playMenuManager.cam_3d_offset_lanscape;
        float p = pitch * Mathf.PI / 180f, y = yaw * Mathf.PI / 180f;
        float flat = d * (float)System.Math.Cos(p);
        transform.position = new Vector3(-flat * (float)System.Math.Sin(y), d * (float)System.Math.Sin(p), -flat * (float)System.Math.Cos(y) + offset);
        transform.localEulerAngles = new Vector3(pitch, yaw, 0f);
    }

    public void CamEnable(bool state)
    {
        drag_enabled = state;
    }

    /// <summary>
    /// 2D or 3D as pref_cam_3dMode says; the pieces and the game UI follow.
    /// </summary>
    public void ApplyViewMode(bool init)
    {
        if (init)
        {
            SetViewSide();
            ResetView();
        }
        Place();
        playMenuManager.boardVisual.RefreshPieces();
        playMenuManager.OnSwitchViewMode();
    }

    public void OnSwitchOrient()
    {
        Place();
    }

    public void CamDemo(bool state)
    {
        if (state == demo) return;
        demo = state;
        if (demo) yaw_before_demo = yaw;
        else yaw = yaw_before_demo;
        Place();
    }

    public void ResetView()
    {
        yaw = viewside_current * 180f;
        yaw_before_demo = yaw;
        pitch = pitch_default;
        Place();
    }
}
