namespace ForeverLauncher
{
    /// <summary>一个 realm：名字、worldserver 配置文件（-c 参数）、端口、是否启用（localservers.json 的 realms 条目）</summary>
    public sealed class RealmServerConfig
    {
        public string Name = "Normal";
        public string Config = "";
        public int Port = 8085;
        public bool Enabled = true;
    }
}
