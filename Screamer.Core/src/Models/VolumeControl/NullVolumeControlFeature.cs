/*
 * Volume-control feature whose ApplyVolume does nothing, so volume requests reach no output; it
 * passes false and DefaultVolume to the base constructor.
 */
using System;

namespace Screamer.Core.Models.VolumeControl
{
    public sealed class NullVolumeControlFeature : BaseVolumeControlFeature
    {
        public NullVolumeControlFeature(IServiceProvider serviceProvider, StreamContext context)
            : base(serviceProvider, context, false, DefaultVolume)
        {
        }

        protected override void ApplyVolume(double volume)
        {
        }
    }
}
