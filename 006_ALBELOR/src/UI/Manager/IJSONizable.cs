using System.Text;

namespace ALBELOR.UI.Manager
{
    /// <summary>
    /// An object that writes itself as JSON text.
    /// </summary>
    public interface IJSONizable
    {
        void Encode(StringBuilder sb);
    }
}
