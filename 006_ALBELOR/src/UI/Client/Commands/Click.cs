/*
 * Serializable command carrying only the string identifier passed to its constructor.
 */
using System;
using ALBELOR.UI.Manager;

namespace ALBELOR.UI.Client.Commands
{
  [Serializable]
  public class Click
  {

    public string ID;
    public Click(string id)
    {
      this.ID = id;
    }

  }
}
