// Stand-in for Reaktion's ConstantMotion: turns its object at rotation.velocity degrees a second around rotation.axis.
using UnityEngine;

namespace Reaktion
{
    public class ConstantMotion : MonoBehaviour
    {
        [System.Serializable]
        public class TransformElement
        {
            public Vector3 axis = Vector3.forward;
            public float velocity;
        }

        public TransformElement rotation = new TransformElement();

        void Update()
        {
            Vector3 turn = rotation.axis * (rotation.velocity * Time.deltaTime);
            transform.Rotate(turn.x, turn.y, turn.z);
        }
    }
}
