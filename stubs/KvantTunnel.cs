// Stand-in for the Kvant Tunnel renderer: plain, no rendering; it keeps the scroll offset it is given.
using UnityEngine;

namespace Kvant
{
    public class Tunnel : MonoBehaviour
    {
        public float offset;
    }
}
