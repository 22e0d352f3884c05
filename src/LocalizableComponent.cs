/*
 * Base component for text that reacts to a language change; OnLanguageChanged does nothing until
 * overridden.
 */
using UnityEngine;

public class LocalizableComponent : MonoBehaviour
{       
    public virtual void OnLanguageChanged()
    {
        
    }
}
