/*
 * Detects a fast downward swipe of the first touch in the current scene and raises SwipeFinished.
 * The start position and time are recorded when the touch begins. When it ends, the distance,
 * angle and speed between the two points are tested.
 */
using UnityEngine;

public delegate void SwipeGestureEventHandler(object sender);

public class SwipeGesture : MonoBehaviour {
  private Vector2 _startPosition;
  private float _startTime;

  public event SwipeGestureEventHandler SwipeFinished;

  // Update is called once per frame
  void Update() {
    if (this.gameObject.scene.name != NavigationManager.CurrentSceneName) {
      return;
    }

    if (Input.touchCount > 0) {
      if (Input.GetTouch(0).phase == TouchPhase.Ended) {
        Vector2 _endPosition = Input.GetTouch(0).position;
        Vector2 _direction = _endPosition - _startPosition;
        float _distance = Mathf.Sqrt(Mathf.Pow(_direction.x, 2) + Mathf.Pow(_direction.y, 2));
        float _angle = Mathf.Atan(_direction.y / _direction.x) * 180 / Mathf.PI;
        float _deltaTime = Time.time - _startTime;
        float _speed = _distance / _deltaTime;

        if (_startPosition.y > _endPosition.y) {
          if (_angle < 0f) {
            _angle = _angle * 1;
          }

          // Needs more than 300 pixels of travel, an angle below 10 degrees and a speed above 1000
          // pixels per second. For example, 500 pixels in 0.25 s gives 2000.
          if (_distance > 300f && _angle < 10f && _speed > 1000) {
            if (SwipeFinished != null) {
              SwipeFinished(this);
            }
          }
        }
      }
    }

    // Records where and when touch 0 begins. The end test above reads these values on a later
    // frame.
    if (Input.touchCount > 0) {
      if (Input.GetTouch(0).phase == TouchPhase.Began) {
        _startPosition = Input.GetTouch(0).position;
        _startTime = Time.time;
      }
    }
  }
}
