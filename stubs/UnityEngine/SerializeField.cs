// Engine stand-in: marks a private field that a scene sets.
using System;

namespace UnityEngine {
[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute {
}
}
