// Stand-in for Reaktion's ConstantMotion: turns its object at rotation.velocity degrees a second around its z axis.
using UnityEngine;

namespace Reaktion
{
    public class ConstantMotion : MonoBehaviour
    {
        [System.Serializable]
        public class TransformElement
        {
            public float velocity;
        }

        public TransformElement rotation = new TransformElement();

        void Update()
        {
            Vector3 turn = Vector3.forward * (rotation.velocity * Time.deltaTime);
            transform.Rotate(turn.x, turn.y, turn.z);
        }
    }
}
