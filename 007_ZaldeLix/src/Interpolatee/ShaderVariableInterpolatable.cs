using UnityEngine;

namespace ZaldeLix.Interpolatee
{
    /// <summary>
    /// This class has no behaviour; its Start and Update methods are empty.
    /// </summary>
    public class ShaderVariableInterpolatable : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
