/*
 * A marker that uses the base MetaMarker fade and minimap behaviour unchanged.
 */
using UnityEngine;

public class InfoMetaMarker : MetaMarker
{
}
