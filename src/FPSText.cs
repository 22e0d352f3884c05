/*
 * Shows the frame rate and frame time in a TextMeshPro label, refreshed about every updateInterval
 * seconds of unscaled real time.
 */
using System.Text;
using TMPro;
using UnityEngine;

/* output format:
 *      x.x ms (yy fps)
 */
public class FPSText : MonoBehaviour
{
    public float updateInterval = 0.5f;

    private TextMeshProUGUI tmp;
    private StringBuilder sb;
    private string format;

    private double lastInterval;
    private int frames;
    private float fps;


    void Awake()
    {
        tmp = GetComponent<TextMeshProUGUI>();
        
        sb = new StringBuilder(64);
        format = "{0:0.0} ms ({1:0.} fps)";
    }


    void Start()
    {
        // Measuring starts at Start, so frames counted before it are ignored.
        lastInterval = Time.realtimeSinceStartup;
        frames = 0;
    }

    void Update()
    {
        ++frames;
        float timeNow = Time.realtimeSinceStartup;

        if (timeNow > lastInterval + updateInterval)
        {
            // 30 frames over 0.5 s gives 60 fps, shown as "16.7 ms (60 fps)".
            fps = (float)(frames / (timeNow - lastInterval));

            frames = 0;
            lastInterval = timeNow;

            // The builder is cleared and reused, and handed to SetText directly, so no new string
            // is built on each refresh.
            sb.Length = 0;
            sb.AppendFormat(format, 1000f / fps, fps);
            tmp.SetText(sb);
        }
    }
}
