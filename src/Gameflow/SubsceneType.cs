/*
 * Kinds of subscene, Trigger or Teleport, in the Gameflow namespace.
 */
namespace Gameflow
{
    public enum SubsceneType { Trigger, Teleport }
}
