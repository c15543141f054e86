/*
 * Reapplies this object's sibling order every frame. lastIndex wins over firstIndex, which wins
 * over index, and a negative index changes nothing.
 */
using UnityEngine;

public class SetSiblingIndex : MonoBehaviour
{
    public int index;
    public bool firstIndex;
    public bool lastIndex;

    private void Start() 
    {
        Update();
    }

    private void Update()
    {
        if (lastIndex) transform.SetAsLastSibling();
        else if(firstIndex) transform.SetAsFirstSibling();
        else if (index>=0) transform.SetSiblingIndex(index);

    }
}
