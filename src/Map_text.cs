/*
 * Copies the parent renderer's sorting layer and order onto this renderer at start; without a
 * parent renderer it does nothing.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class Map_text : MonoBehaviour
{
	void Start ()
	{
		Renderer renderer = this.GetComponent<Renderer>();
		Renderer parentRenderer = this.transform.parent.GetComponent<Renderer>();
		if (null == parentRenderer) {
			return;
		}
		renderer.sortingLayerName = parentRenderer.sortingLayerName;
		renderer.sortingLayerID = parentRenderer.sortingLayerID;
		renderer.sortingOrder = parentRenderer.sortingOrder;
	}
}
