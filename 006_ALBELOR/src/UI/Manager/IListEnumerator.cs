using System.Collections;

namespace ALBELOR.UI.Manager
{
    /// <summary>
    /// Enumerator over the list a ListManager holds.
    /// </summary>
    public interface IListEnumerator : IEnumerator
    {
    }

    public delegate void PositionChangedDelegate(object sender, PositionChangeEventArgs e);

    /// <summary>
    /// Raised before the position moves; setting Cancel keeps the old position.
    /// </summary>
    public delegate void PositionChangingDelegate(object sender, PositionChangeEventArgs e);
}
