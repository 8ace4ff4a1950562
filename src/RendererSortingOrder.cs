/*
 * Copies the serialized sorting order onto the required Renderer once in Awake, in edit mode as
 * well as play mode; later changes to the field are not pushed again.
 */
using UnityEngine;

// utility class to set sorting order on renderer
[ExecuteInEditMode]
[RequireComponent(typeof(Renderer))]
public class RendererSortingOrder : MonoBehaviour
{
    [SerializeField]
    private int                 m_sortingOrder;

    private Renderer            m_renderer;

    private void                Awake( )
    {
        m_renderer = GetComponent<Renderer>( );
        m_renderer.sortingOrder = m_sortingOrder;
    }
}
