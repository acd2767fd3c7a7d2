/*
 * A button whose several images follow its state together. Scripts use it as a plain Button.
 */
using UnityEngine.UI;

namespace Ultraleap.UI
{
    public class MultiImageButton : Button
    {
    }
}
