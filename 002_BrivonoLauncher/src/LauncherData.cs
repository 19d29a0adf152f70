/*
 * Declares the LinkType enum and the RawData struct, which only holds fields and has no methods.
 */
using System.Collections.Generic;
using Brivono.Launcher;
using UnityEngine;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using YamlDotNet.Serialization.NodeDeserializers;
using Csv;

namespace Brivono.Launcher {
  public enum LinkType {
    Browser,
    EmbeddedVideo,
  };
  /// <summary>
  /// Assigning a RawData copies its fields, but text and children stay shared references to the
  /// same array and list.
  /// </summary>
  struct RawData {
    public string color;
    public string uri;
    public string logo;
    public string background;
    public string tag;
    public string thumbnail;
    public string[] text;
    public string icon;
    public string link;
    public string music;
    public string youtube;
    public Particles particles;
    public List<string> children;
  }
}
