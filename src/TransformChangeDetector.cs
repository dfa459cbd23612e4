using UnityEngine;

namespace Brivatia
{
    [ExecuteAlways]
    public class TransformChangeDetector : MonoBehaviour
    {
        [System.Flags] public enum Mode { None = 0, Edit = 1, Play = 2 };
        public Mode modesToExecute = Mode.Edit;

        public bool shouldExecute
        {
            get
            {
#if UNITY_EDITOR
                bool isPlaying = Application.isPlaying;
#else
                bool isPlaying = true;
#endif
                return isPlaying && (modesToExecute & Mode.Play) != 0 || !isPlaying && (modesToExecute & Mode.Edit) != 0;
            }
        }

        ITransformChangeListener[] transformChangeListeners;

        private void OnEnable()
        {
            UpdateListeners();
        }

        private void Awake()
        {
            UpdateListeners();
        }

        private void Start()
        {
            UpdateListeners();
        }

        public void UpdateListeners()
        {
            if (shouldExecute)
            {
                transformChangeListeners = this.GetComponents<ITransformChangeListener>();
            }
        }

        private void Update()
        {
            if (shouldExecute)
            {
                InformListeners();
            }
        }

        private void InformListeners()
        {
            if (transform.hasChanged && transformChangeListeners != null)
                for(int i = 0; i < transformChangeListeners.Length; i++)
                {
                    transformChangeListeners[i].TransformChanged();
                }
            transform.hasChanged = false;
        }
    }
}
