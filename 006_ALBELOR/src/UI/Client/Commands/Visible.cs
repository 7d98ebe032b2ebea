/*
 * Serializable command pairing an identifier with a text string, both set once by its constructor.
 */
using System;
using ALBELOR.UI.Manager;

namespace ALBELOR.UI.Client.Commands
{
  [Serializable]
  public class Visible
  {

    public string ID, Text;
    public Visible(string id, string text)
    {
      this.ID = id;
      this.Text = text;
    }

  }
}
