using System;
using System.Collections.Generic;
using Broadcast.AddIn.Integration;

namespace Broadcast.AddIn.Configuration
{
    /// <summary>
    /// Command with a key and id to be sent to the BCServer
    /// </summary>
    public class ServerCommand
    {
        /// <summary>
        /// The key has only a private setter, so it is fixed after construction.
        /// </summary>
        private String _key;
        private List<Parameter> _parameters;

        /// <summary>
        /// Id of the command
        /// </summary>
        public String Key
        {
            get { return this._key; }
            private set
            {
                this._key = value;
            }
        }

        /// <summary>
        /// Global Id for the command
        /// </summary>
        public String Id { get; private set; }

        /// <summary>
        /// The parameters to be sent to the BCServer when this command is run
        /// </summary>
        public List<Parameter> Parameters
        {
            get
            {
                return this._parameters;
            }
            private set
            {
                _parameters = value;
            }
        }

        /// <summary>
        /// The parameterless constructor uses empty strings, never null, for the key and id, and
        /// starts with an empty parameter list.
        /// </summary>
        public ServerCommand()
        {
            this._key = String.Empty;
            this.Id = String.Empty;
            this._parameters = new List<ServerCommand.Parameter>();
        }

        /// <summary>
        /// The key and id are stored as given, with no null check.
        /// </summary>
        public ServerCommand(String key, string id)
        {
            this._key = key;
            this.Id = id;
            this._parameters = new List<ServerCommand.Parameter>();
        }

        /// <summary>
        /// Adds a parameter to the command
        /// </summary>
        /// <param name="key">key og parameter</param>
        /// <param name="id">Id of parameter</param>
        public void AddParameter(String key, String id)
        {
            // Parameters are appended in call order, and duplicates are kept.
            _parameters.Add(new Parameter(key, id));
        }

        /// <summary>
        /// A parameter for a command
        /// </summary>
        public class Parameter
        {
            /// <summary>
            /// key - Eg used for variables in code eg Account
            /// </summary>
            public String Key { get; set; }

            /// <summary>
            /// Id of Parameter
            /// </summary>
            public String Id { get; set; }

            /// <summary>
            /// Unlike ServerCommand, a parameter's key and id stay publicly settable after
            /// construction.
            /// </summary>
            public Parameter(String key, String id)
            {
                Key = key;
                Id = id;
            }
        }
    }
}
