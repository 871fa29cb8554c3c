/// <summary>
/// Transition styles passed to NavigationManager push and pop calls.
/// </summary>
public enum TransitionType {
  Disolve,
  DisolveModal,
  DisolveOutModal,
  Left,
  Right,
  ModelIn,
  ModelOut
}
