using System;

// Engine stand-in: names a component that must sit on the same object.
namespace UnityEngine {
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class RequireComponent : Attribute {
  public readonly Type Required;

  public RequireComponent(Type requiredComponent) {
    Required = requiredComponent;
  }
}
}
