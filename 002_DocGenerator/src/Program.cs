using System.Collections.Generic;



namespace DocGenerator
{
    internal class Program
    {


        /// <summary>
        /// Holds the comments extracted for one method: its description, parameters and return
        /// value.
        /// </summary>
        internal class CommentBlock
        {
            public string MethodComment { get; set; }
            /// <summary>
            /// Maps each parameter name to its comment.
            /// </summary>
            public Dictionary<string, string> ParametersComment { get; set; }
            public string ReturnComment { get; set; }
        }


    }
}
