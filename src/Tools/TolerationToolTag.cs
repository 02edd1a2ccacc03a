namespace QuavoVan.Common.Tools
{
    using System;

    /// <summary>
    /// Tag for toleration tools.
    /// </summary>
    /// <typeparam name="TTarget">The type of target to change toleration behavior on.</typeparam>
    /// <typeparam name="TToolTypes">The types to save.</typeparam>
    public sealed class TolerationToolTag<TTarget, TToolTypes>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TolerationToolTag{TTarget,TToolTypes}"/> class.
        /// </summary>
        /// <param name="target">The target to change toleration behavior on.</param>
        /// <param name="handler">The function to call if this tag is selected.</param>
        /// <param name="types">The selected tolerations types.</param>
        public TolerationToolTag(TTarget target, Func<TTarget, bool> handler, TToolTypes types)
        {
            // Target, handler and types are fixed here; the getters have private setters and
            // nothing else in the class changes them.
            this.Target = target;
            // The handler may be null; SwitchToggle then refuses to switch, but
            // UpdateTolerationBehavior calls it without a check, so a click needs a non-null
            // handler.
            this.Handler = handler;
            this.Types = types;
        }

        /// <summary>
        /// Gets the target.
        /// </summary>
        /// <value>Target</value>
        public TTarget Target { get; private set; }

        /// <summary>
        /// Gets the handler which performs the target toleration change.
        /// </summary>
        /// <value>Handler</value>
        public Func<TTarget, bool> Handler { get; private set; }

        /// <summary>
        /// Gets the toleration types.
        /// </summary>
        /// <value>Types</value>
        public TToolTypes Types { get; private set; }
    }
}
