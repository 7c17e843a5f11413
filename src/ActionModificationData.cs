/*
 * Empty abstract serializable base; only subclasses can construct it.
 */
namespace MatchLogic
{
  using System;

[Serializable]
  public abstract class ActionModificationData
  {
    protected ActionModificationData()
    {
    }
  }
}
