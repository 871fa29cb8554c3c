using System;

// Engine stand-in: marks a private field that a scene sets.
namespace UnityEngine {
[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute {
}
}
