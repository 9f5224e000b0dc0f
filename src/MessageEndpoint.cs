/*
 * An immutable value naming one message endpoint by module, component and object name, with a
 * depth from 1 to 3 that either constructor computes once from the module and component names.
 */
namespace VisualEther
{
    public struct MessageEndpoint
    {
        public MessageEndpoint(MessageFilter.Node node)
        {
            module = node.Module;
            fullComponentName = node.FullComponentName;
            fullObjectName = node.FullObjectName;
            depth = CalculateDepth(module, fullComponentName);
        }

        public MessageEndpoint(string module, string fullComponentName, string fullObjectName)
        {
            this.module = module;
            this.fullComponentName = fullComponentName;
            this.fullObjectName = fullObjectName;
            depth = CalculateDepth(module, fullComponentName);
        }

        /// <summary>
        /// The component test comes first, so a component name of "component" gives 1 even when
        /// module is "module"; any other pair gives 3, and a default-constructed value keeps depth
        /// 0.
        /// </summary>
        private static int CalculateDepth(string module, string fullComponentName)
        {
            var depth = 3;
            if(fullComponentName == "component")
                depth = 1;
            else if(module == "module" || module == "component")
                depth = 2;
            return depth;
        }

        public string Module => module;

        public string FullComponentName => fullComponentName;

        public string FullObjectName => fullObjectName;

        public int Depth => depth;

        private readonly string module;
        private readonly string fullComponentName;
        private readonly string fullObjectName;
        private readonly int depth;

    }
}
