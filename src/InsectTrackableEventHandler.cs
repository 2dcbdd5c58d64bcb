using UnityEngine;
using Vuforia;

/// <summary>
/// Added at runtime by FlowControl to targets without embed-prefixed names; starts and stops videos
/// and updates the map key.
/// </summary>
public class InsectTrackableEventHandler : MonoBehaviour, ITrackableEventHandler
{
    TrackableBehaviour m_TrackableBehaviour;
    ImageTargetBehaviour m_ImageTargetBehaviour;

    // What to do when the object is created
    void Start()
    {
        // grad TrackableBehaviour component
        m_TrackableBehaviour = GetComponent<TrackableBehaviour>();
		
        // check if it is null
        if (m_TrackableBehaviour != null) {
            // register function when event(s) come
            m_TrackableBehaviour.RegisterTrackableEventHandler(this);
        }

        // grab ImageTargetBehaviour component
        m_ImageTargetBehaviour = GetComponent<ImageTargetBehaviour>();
    }
	
    // Functio to listen already registered event, be called once with new status, when status changes 
    // iPrev: previous status
    // iNew:  new status
    public void OnTrackableStateChanged(
		TrackableBehaviour.Status iPrev,
		TrackableBehaviour.Status iNew)
    {
        // found this object in current camera view (stays at least one frame)
        if (iNew == TrackableBehaviour.Status.DETECTED ||
                iNew == TrackableBehaviour.Status.TRACKED)
        {
            OnTrackingFound();
        }
        // object is not in this camera view
        else
        {
            OnTrackingLost();
        }
    }
	
    // Execute when tracking found
    void OnTrackingFound()
    {
        Debug.Log("[InsectTrackableEventHandler] OnTrackingFound " + m_TrackableBehaviour.TrackableName);

        // if any video is playing, return
        if (GlobalParam.Instance.IsPlayingVideo)
        {
            return;
        }

        GlobalParam.Instance.IsTracking = true;

        // judge if it a video embedded it AR model
        if (m_TrackableBehaviour.TrackableName.Contains(GlobalParam.Instance.m_EmbedPrefix))
        {
            GlobalParam.Instance.m_VideoPlayer.gameObject.SetActive(true);
            int _Index = m_TrackableBehaviour.TrackableName.IndexOf(GlobalParam.Instance.m_EmbedPrefix);
            string _Name = m_TrackableBehaviour.TrackableName.Remove(_Index, GlobalParam.Instance.m_EmbedPrefix.Length);
            FitTargetSize();
            GlobalParam.Instance.m_VideoPlayer.url = Application.streamingAssetsPath + "/" + _Name + "_L.mp4";
            GlobalParam.Instance.m_VideoPlayer.Play();
            GlobalParam.Instance.IsPlayingVideo = true;

            if (MapDataManager.Instance != null)
            {
                MapDataManager.Instance.CurKey = _Name;
            }
        }
        else
        {
            FitTargetSize();
            VideoManager.Instance.TargetDetected(m_TrackableBehaviour.TrackableName);

            if (MapDataManager.Instance != null)
            {
                MapDataManager.Instance.CurKey = m_TrackableBehaviour.TrackableName;
            }
        }
    }

    // Execute when tracking lost
    void OnTrackingLost()
    {
        Debug.Log("[InsectTrackableEventHandler] OnTrackingLost " + m_TrackableBehaviour.TrackableName);
        GlobalParam.Instance.IsTracking = false;
        VideoManager.Instance.LostTracking();

        if (!VideoManager.Instance.IsFullScreen)
        {
            VideoManager.Instance.StopPlay();
        }

        if (MapDataManager.Instance != null)
        {
            // Clearing the key hides the map button.
            MapDataManager.Instance.CurKey = string.Empty;
        }

    }

    void FitTargetSize()
    {
        if (m_ImageTargetBehaviour != null)
        {
            Debug.Log(m_ImageTargetBehaviour.GetSize().ToString());
            Vector2 _Size = m_ImageTargetBehaviour.GetSize();
            // The player quad is scaled to the target size in target units, so its local mesh is
            // taken to be 1x1.
            GlobalParam.Instance.m_VideoPlayer.transform.localScale = new Vector3(_Size.x, _Size.y, 1f);
        }
    }
}
