using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.AspNetCore.Mvc.ApplicationParts;

namespace SeldaRen.Data.Extensions
{
    /// <summary>
    /// An MVC application part that publishes one controller type rather than its whole assembly,
    /// so the other controllers of that assembly stay with whoever adds the assembly.
    /// </summary>
    internal sealed class ControllerTypePart : ApplicationPart, IApplicationPartTypeProvider
    {
        private readonly Type controllerType;

        public ControllerTypePart(Type controllerType) => this.controllerType = controllerType;

        public override string Name => controllerType.Name;

        public IEnumerable<TypeInfo> Types => new[] { controllerType.GetTypeInfo() };
    }
}
