using UnityEngine;

namespace LorreNix
{
    /// <summary>
    /// One instance of T per scene; a later one is marked DuplicatedSingleton and destroyed.
    /// </summary>
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get; private set; }

        public bool DuplicatedSingleton { get; private set; }

        protected virtual void Awake()
        {
            if (Instance != null && Instance != this)
            {
                DuplicatedSingleton = true;
                Destroy(gameObject);
                return;
            }
            Instance = (T)this;
            if (this is IPersistent)
                DontDestroyOnLoad(gameObject);
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }

    internal interface IPersistent { }

    /// <summary>A Singleton kept across scenes.</summary>
    public abstract class PersistentSingleton<T> : Singleton<T>, IPersistent where T : PersistentSingleton<T> { }
}
