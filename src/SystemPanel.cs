using UnityEngine;

// The pause panel. From its main page it closes at once; with one of its pages open (settings, quit
// confirmation) the pause button closes that page first.
public class SystemPanel : UIPanel
{
    [SerializeField] private UIPanel[] m_Pages = new UIPanel[0];

    public bool canClose
    {
        get {
            foreach (var page in m_Pages) {
                if (IsShown(page)) return false;
            }
            return true;
        }
    }

    public void Close()
    {
        foreach (var page in m_Pages) {
            if (IsShown(page)) page.Hide();
        }
    }

    private static bool IsShown(UIPanel page)
    {
        return page != null && page.gameObject.activeInHierarchy && page.GetComponent<CanvasGroup>().alpha > 0f;
    }
}
