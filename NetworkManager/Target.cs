/*
 * Plain data holder of five settable auto-properties for one host entry, with no logic, validation
 * or defaults beyond the language's.
 */
namespace NetworkManager
{
    public class Target
    {
        public bool  UseHttp           { get; set; }
        public bool  ShowAlert         { get; set; }
        public int   Sensitivity       { get; set; }

        public string Host             { get; set; }
        public string Description      { get; set; }
    }
}
