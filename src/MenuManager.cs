using UnityEngine;

/// <summary>
/// The pause menu: the menu button opens and closes it, and opening it returns its items to
/// unselected.
/// </summary>
public class MenuManager : MonoBehaviour
{
    [SerializeField] private MenuItem[] _items;

    public bool Active { get; private set; }

    private void Update()
    {
        if (U.GetButtonDown(ButtonType.MENU))
        {
            Active = !Active;
            _items.SetActive(Active);
            if (Active)
            {
                _items.Reset();
            }
        }
    }
}
