/*
 * Stores a message kind, key and arguments, and builds the text on each ToString call by passing
 * Key and Args to L.Get.
 */
namespace ForeverLauncher
{
    /// <summary>可本地化的消息：key + 参数，由 L.Get 格式化</summary>
    public sealed class Msg
    {
        /// <summary>消息 key</summary>
        public readonly string Key;
        public readonly object[] Args;
        public readonly MsgKind Kind;
        public Msg(MsgKind kind, string key, params object[] args)
        {
            Kind = kind;
            Key = key;
            Args = args;
        }
        public override string ToString() { return L.Get(Key, Args); }
    }
}
