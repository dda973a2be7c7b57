/*
 * Places and turns this object each frame around a followed object. Mouse movement sets yaw and
 * pitch, and the scroll wheel scales the zoom distance. Update passes input to the rotate and zoom
 * methods, which change the Current fields. It then reads those fields back through the getters to
 * build the pose. Beyond ThirdDistance the angles switch to fixed values, and at FirstDistance the
 * camera sits on the pivot with no side offset.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public GameObject FollowObject;
    public bool InvertY = false;
    public float HorizontalSpeed = .3f;
    public float VerticalSpeed = .3f;
    public float ZoomSpeed = .3f;
    public float FirstDistance = .1f;
    public float ThirdDistance = 5;
    public float ThirdPitch = 45;
    public float CurrentDistance = 0;
    public float CurrentYaw = 0;
    public float CurrentPitch = 0;
    public float MaxDistance = 50;
    public float VerticalOffset = 1;
    public float SideOffset = .5f;
    private Vector3 Position;
    private Vector3 EulerAngles;
    
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (FollowObject)
        {
            RotateHorizontal(Input.mousePositionDelta.x);
            RotateVertical(Input.mousePositionDelta.y);
            Zoom(-Input.mouseScrollDelta.y);
            EulerAngles.x= GetPitch();
            EulerAngles.y = GetYaw();
            // The pivot is the target raised by VerticalOffset; the camera moves back from it
            // along the view direction by the distance, then sideways along the view's right axis
            // by the side offset.
            Position = FollowObject.transform.position + Vector3.up * VerticalOffset - Quaternion.Euler(EulerAngles) * Vector3.forward * (GetDistance()) + Quaternion.Euler(EulerAngles)*Vector3.right*GetSideOffset();
 
            transform.SetPositionAndRotation(Position, Quaternion.Euler(EulerAngles));
        }
    }
    public float GetYaw()
    {
        // Past ThirdDistance yaw is fixed at 45 degrees; mouse input still accumulates in
        // CurrentYaw and shows again after zooming back in.
        return CurrentDistance > ThirdDistance ? 45:CurrentYaw;
    }
    public float GetPitch()
    {
        return CurrentDistance > ThirdDistance ? ThirdPitch : CurrentPitch;
    }
    private float GetDistance()
    {
        // Zoom clamps CurrentDistance to at least FirstDistance, so this yields 0, a camera on the
        // pivot, exactly when the distance is at that minimum.
        return (CurrentDistance > FirstDistance) ? CurrentDistance : 0;
    }

    private float GetSideOffset()
    {
        if (CurrentDistance <= FirstDistance || CurrentDistance >= ThirdDistance)
        {
            return 0;
        }
        // Example with FirstDistance .1, ThirdDistance 5 and distance 2.55: ratio = 1 - 2.45/4.9 =
        // 0.5, squared 0.25, so the offset is 0.125 of SideOffset's .5 scale, fading to 0 at
        // ThirdDistance.
        float SideRatio =1-(CurrentDistance - FirstDistance) / (ThirdDistance - FirstDistance);
        return SideOffset * SideRatio * SideRatio;
    }

    public void RotateHorizontal(float angle)
    {
        CurrentYaw += angle * HorizontalSpeed;
        // The remainder keeps the sign, so -370 becomes -10 rather than 350.
        CurrentYaw %= 360;
    }
    public void RotateVertical(float angle)
    {
        CurrentPitch += (InvertY ? angle : -angle) * VerticalSpeed;
        CurrentPitch = Mathf.Clamp(CurrentPitch, -90, 90);
    }
    public void Zoom(float delta)
    {
        // Update passes the negated scroll, so one notch up gives factor 1 - 0.3 = 0.7. Starting
        // from 0 the product stays 0, and only the clamp below lifts it to FirstDistance.
        CurrentDistance *= 1 + delta * ZoomSpeed;
        if (CurrentDistance < FirstDistance)
        {
            CurrentDistance = FirstDistance;
        }
        if(CurrentDistance > MaxDistance)
        {
            CurrentDistance = MaxDistance;
        }
    }
}
