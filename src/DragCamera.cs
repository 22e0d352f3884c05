/*
 * Pans this object by giving its 2D rigidbody a velocity while the left mouse button is dragged,
 * and keeps the main camera inside the bounds of the map's first child MeshRenderer. Mouse
 * positions are projected onto the z = 0 plane to get world points.
 */
using UnityEngine;

public class DragCamera : MonoBehaviour {

  public GameObject map;

  bool dragging = false;

	Vector3 previous, delta;
	Rigidbody2D rigidbody;

	public float forceScale = 10f;

	Plane plane = new Plane();

	MeshRenderer mesh;

	void Start() {
		rigidbody = GetComponent<Rigidbody2D>();
		if (rigidbody == null) {
			rigidbody = gameObject.AddComponent<Rigidbody2D>();
		}
		rigidbody.gravityScale = 0f;
		rigidbody.drag = 2.5f;
		// All three points lie in z = 0, so this is the world XY plane.
		plane.Set3Points(new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, 0f), new Vector3(0f, 0f, 0f));

		mesh = map.GetComponentInChildren<MeshRenderer>();
	}

  void FixedUpdate() {
  }

	void Update () {
		if (Input.GetMouseButtonDown(0)) {
			dragging = true;
			previous = ScreenPointToWorldPoint(Input.mousePosition);
		}

		if (Input.GetMouseButtonUp(0)) {
			dragging = false;
			delta = Vector3.zero;
		}
		
		if (dragging) {
			Vector3 position = ScreenPointToWorldPoint(Input.mousePosition);
			delta = position - previous;
			// previous is set only on press, so delta measures the whole drag so far; velocity
			// points the opposite way, times 10, and the drag of 2.5 slows it after release.
			rigidbody.velocity = -10f * delta;
		}
	}

	void LateUpdate() {
		Vector3 position = Camera.main.transform.position;
		Vector3 min = mesh.bounds.min;
		Vector3 max = mesh.bounds.max;
		
		if (position.x < min.x || position.x > max.x) {
			position.x = Mathf.Clamp(position.x, min.x, max.x);
			Camera.main.transform.position = position;
		}

		if (position.y < min.y || position.y > max.y) {
			position.y = Mathf.Clamp(position.y, min.y, max.y);
			Camera.main.transform.position = position;
		}
	}

	Vector3 ScreenPointToWorldPoint(Vector3 screenPoint) {
		Ray mouseRay = Camera.main.ScreenPointToRay(screenPoint);
		float distance;
		if (plane.Raycast(mouseRay, out distance)) {
			return mouseRay.GetPoint(distance);
		}
		// A ray that misses the plane yields the origin.
		return Vector3.zero;
	}

}
