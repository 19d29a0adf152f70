/*
 * Wraps a Unity Resolution so it can be stored as text in the form width,height,refreshRate and
 * converted back. Implicit conversions go to and from string and to Resolution. Parsing removes
 * spaces, splits on commas, and returns an all-zero resolution for empty input or any count of
 * parts other than three.
 */
using System;
using UnityEngine;

public struct ResolutionWrapper {
    public Resolution resolution;
    public ResolutionWrapper(int width, int height, int refreshRate) {
        resolution = new Resolution();
        resolution.width = width;
        resolution.height = height;
        resolution.refreshRate = refreshRate;
    }
    public ResolutionWrapper(Resolution resolution) {
        this.resolution = resolution;
    }
    /// <summary>
    /// Same parsing rules as FromString.
    /// </summary>
    public ResolutionWrapper(string resolution) {
        this.resolution = FromString(resolution);
    }

    public static implicit operator Resolution(ResolutionWrapper instance) {
        return instance.resolution;
    }
    public static implicit operator string(ResolutionWrapper instance) {
        return instance.ToString();
    }
    public static implicit operator ResolutionWrapper(string str) {
        return FromString(str);
    }
    public static ResolutionWrapper FromString(string str) {
        ResolutionWrapper wrapper = new ResolutionWrapper();
        if (string.IsNullOrEmpty(str))
            return wrapper;
        // Removing spaces first lets "1920, 1080, 60" parse as 1920, 1080 and 60.
        str = str.Replace(" ", "");

        string[] strArr = str.Split(','); 

        // "1920,1080" or "1920,1080,60,1" returns an all-zero value instead of throwing.
        if (strArr.Length != 3)
            return wrapper;
        // Convert.ToInt32 throws FormatException if a part is not a number, such as "1920,abc,60".
        wrapper.resolution.width = System.Convert.ToInt32(strArr[0]);
        wrapper.resolution.height = System.Convert.ToInt32(strArr[1]);
        wrapper.resolution.refreshRate = System.Convert.ToInt32(strArr[2]);
        return wrapper;
    }
    /// <summary>
    /// Produces the same comma form FromString reads, so a round trip gives back the same numbers.
    /// </summary>
    public override string ToString() {
        return $"{resolution.width},{resolution.height},{resolution.refreshRate}";
    }
}
