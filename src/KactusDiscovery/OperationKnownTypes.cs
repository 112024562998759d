using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
namespace KactusDiscovery
{
    /// <summary>
    /// Mono's message formatter leaves out the known types of a synchronous operation (its
    /// ServiceKnownType attributes), so an object[] sent as object fails to serialize; this behavior
    /// hands them to the operation's serializer.
    /// </summary>
    internal class OperationKnownTypes : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        private OperationKnownTypes(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Union(operation.KnownTypes).ToList());
        }

        /// <summary>Puts the behavior on every operation of the contract.</summary>
        internal static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new OperationKnownTypes(operation));
            }
        }
    }
}
