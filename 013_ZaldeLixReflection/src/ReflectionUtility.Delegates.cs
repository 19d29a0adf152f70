namespace ZaldeLix.Reflection
{
    #region Enums

    /// <summary>
    /// Values are distinct, but nothing shown relies on them beyond telling members apart.
    /// </summary>
    public enum MemberType
    {
        Method = 0x13,
        Getter = 0xB,
        Setter = 0x17
    }

    #endregion

    /// <summary>
    /// General delegate construction for any reflection operation including: fields, properties, and methods (static and instance).
    /// </summary>
    /// <typeparam name="TReturn">Method or getter method return type</typeparam>
    /// <typeparam name="TParam1">First method or setter call parameter type</typeparam>
    /// <typeparam name="TParam2">Second method call parameter type</typeparam>
    /// <typeparam name="TParam3">Third method call parameter type</typeparam>
    /// <typeparam name="TParam4">Fourth method call parameter type</typeparam>
    /// <param name="instance">Invocation instance. Can also be <see langword="null"/> if the method is static.</param>
    /// <param name="param1">First method call parameter</param>
    /// <param name="param2">Second method call parameter</param>
    /// <param name="param3">Third method call parameter</param>
    /// <param name="param4">Fourth method call parameter</param>
    /// <returns>Varied allocated method return value specified by the parameter <see cref="TReturn"/></returns>
    public delegate TReturn RawDelegate<TReturn, TParam1, TParam2, TParam3, TParam4>(
        object instance, TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4);
}
