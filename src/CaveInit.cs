/*
 * Empty MonoBehaviour attached to a GameObject, carrying no fields or behaviour.
 */
using UnityEngine;

public class CaveInit : MonoBehaviour {
    
}
