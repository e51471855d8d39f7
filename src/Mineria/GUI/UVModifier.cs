/*
 * At start, replaces a SkinnedMeshRenderer's mesh with a copy whose UVs are divided by Scale and
 * shifted by Offset.
 */
using UnityEngine;

namespace Mineria.GUI
{
    /// <summary>
    /// UV modifier.
    /// </summary>
    public class UVModifier:MonoBehaviour
    {
        public Vector2 Offset;
        public Vector2 Scale;

        /// <summary>
        /// This function is called when the MonoBehaviour object is created.
        /// </summary>
        void Start()
        {
            var mesh=GetComponent<SkinnedMeshRenderer>();
            if(mesh!=null)
            {
                // Copies the mesh so other users of the shared original keep their UVs.
                var newMesh=Instantiate<Mesh>(mesh.sharedMesh);
                var amuv=newMesh.uv;
                if(amuv!=null)
                {
                    for(int i=0;i<amuv.Length;++i)
                    {
                        // With Scale (2,2) and Offset (0.5,0), u 0.6 becomes 0.3+0.5=0.8.
                        amuv[i].x/=Scale.x;
                        amuv[i].x+=Offset.x;
                        amuv[i].y/=Scale.y;
                        amuv[i].y+=Offset.y;
                    }

                    newMesh.uv=amuv;
                    mesh.sharedMesh=newMesh;
                }
            }
        }
    }
}
