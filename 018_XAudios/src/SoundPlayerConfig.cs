using System;
using UnityEngine;

namespace XAudios {
    /// <summary>
    /// 扩展的构建SoundPlayer的配置参数
    /// </summary>
    public class SoundPlayerConfig {
        // 素材资源的根路径
        public string rootPath;
        // 素材资源的加载器
        public Func<string, AudioClip> loader;
    }
}
