using System.Collections.Generic;

/// <summary>
/// A saved list that holds each item once, and can save the game as an item is added.
/// </summary>
public class CheckableList<T>
{
    public List<T> data;
    private GameManager _gameManager;

    public CheckableList(GameManager gameManager) : this(gameManager, new List<T>())
    {
    }

    public CheckableList(GameManager gameManager, List<T> list)
    {
        _gameManager = gameManager;
        data = list;
    }

    public bool HasElement(T item)
    {
        return data.Contains(item);
    }

    public void AddElementWithCheck(T item, bool save)
    {
        if (HasElement(item))
        {
            return;
        }
        data.Add(item);
        if (save)
        {
            _gameManager.Save();
        }
    }
}
