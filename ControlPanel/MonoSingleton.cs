/*
 * Gives each subclass T one static instance. The first object to awaken claims it, and later
 * duplicates destroy their own GameObject. Instance finds or creates an object lazily and searches
 * only once until the owner is destroyed.
 */
using UnityEngine;

/// <summary>
/// Inherit from this class for a regular old singleton (not persisted across scenes)
/// </summary>
public class MonoSingleton<T> : MonoBehaviour
  where T : MonoSingleton<T>
{
  private static bool searchForInstance = true;

  private static T instance;

  public static T Instance
  {
    get
    {
      // If exactly one object is found, it becomes the instance. If none is found, a new
      // GameObject named after the type is created. If more than one is found, the instance stays
      // null.
      if (!IsInitialized && searchForInstance)
      {
        searchForInstance = false;
        var foundInstances = FindObjectsOfType<T>();
        if (foundInstances.Length == 1)
        {
          instance = foundInstances[0];
        }
        else if (foundInstances.Length <= 1)
        {
          instance = new GameObject().AddComponent<T>();
          instance.transform.name = instance.GetType() + " (singleton)";
        }
      }

      return instance;
    }
  }

  public static void AssertIsInitialized()
  {
  }

  public static bool IsInitialized
  {
    get { return instance != null; }
  }

  protected virtual void Awake()
  {
    // Subclasses that override Awake must call base.Awake for this check to run.
    if (IsInitialized && instance != this)
    {
      if (Application.isEditor)
        DestroyImmediate(gameObject);
      else
        Destroy(gameObject);
    }
    else if (!IsInitialized)
    {
      instance = (T)this;
      searchForInstance = false;
    }
  }

  protected virtual void OnDestroy()
  {
    if (instance == this)
    {
      instance = null;
      searchForInstance = true;
    }
  }
}
