// Stand-in for the outside RotaryControl knob library, which no registry serves: the control
// that SC_CVControl.xaml places, with none of its own members (the markup names none).
using System.Windows.Controls;

namespace RotaryControl
{
    public class RotaryControl : Control
    {
    }
}
