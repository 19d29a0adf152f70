using System;
using UnityEngine;
using ZaldeLix.Utility;

/// <summary>
/// Attribute used for automatic asset initialization.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class InitializeAssetsAttribute : Attribute { }
