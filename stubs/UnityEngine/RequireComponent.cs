// Engine stand-in: names a component that must sit on the same object.
using System;

namespace UnityEngine {
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class RequireComponent : Attribute {
  public RequireComponent(Type requiredComponent) {
  }
}
}
