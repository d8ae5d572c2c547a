namespace Janus.Core.Models
{
    /// <summary>
    /// One constraint on a dependency version, printed as a symbol followed by RequiredVersion.
    /// </summary>
    public class VersionLimit
    {
        /// <summary>
        /// Undefined and any value not listed print RequiredVersion bare.
        /// </summary>
        public enum OperatorType
        {
            GreaterOrEqual,
            Greater,
            LowerOrEqual,
            Lower,
            Equal,
            NotEqual,
            Compatible,
            Custom,
            Undefined,
        }

        /// <summary>
        /// If <see cref="LimitSymbol"/> is Custom, this will contain the symbol used in
        /// version limit.
        /// If the <see cref="LimitSymbol"/> is anything else, this will be an empty string.
        /// </summary>
        public string CustomLimitSymbol { get; set; } = "";

                /// <summary>
        /// How cen the value of <see cref="RequiredVersion"/> be interpreted.
        /// </summary>
        public OperatorType LimitSymbol { get; set; }

        /// <summary>
        /// What version is required. The syntax will depend on <see cref="LimitSymbol"/>. Can be simple version number, for example 0.1.2
        /// or a range, for example 0.1 - 0.1.2
        /// </summary>
        public string RequiredVersion { get; set; }

        /// <summary>
        /// For example, GreaterOrEqual with "1.2" gives "&gt;=1.2", and Custom with "^" gives
        /// "^1.2". A null RequiredVersion prints as empty text only in the default branch.
        /// </summary>
        public override string ToString()
        {
            switch (LimitSymbol)
            {
                case OperatorType.GreaterOrEqual:
                    return ">=" + RequiredVersion;
                case OperatorType.Greater:
                    return ">" + RequiredVersion;
                case OperatorType.LowerOrEqual:
                    return "<=" + RequiredVersion;
                case OperatorType.Lower:
                    return "<" + RequiredVersion;
                case OperatorType.Equal:
                    return "==" + RequiredVersion;
                case OperatorType.NotEqual:
                    return "!=" + RequiredVersion;
                case OperatorType.Compatible:
                    return "~=" + RequiredVersion;
                case OperatorType.Custom:
                    return CustomLimitSymbol + RequiredVersion;
                default:
                    return RequiredVersion ?? "";
            }
        }
    }
}
