namespace Extended
{
    public class CompositeNode : App.Installer.ContainerBase
    {
        public override string GetName() => BindingMetadata.Messages.owc();

        /// <summary>
        /// The count shown is the total across all three child lists.
        /// </summary>
        public override string ToString() => $"{BindingMetadata.Messages.owd()}{GetTitle()}{BindingMetadata.Messages.kqd()}{GetProperties().Count + GetEventNodes().Count + GetValues().Count}{BindingMetadata.Messages.nkw()}";

    }
}
