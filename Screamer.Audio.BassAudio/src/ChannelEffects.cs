using System.Collections.Generic;
using ManagedBass;

/// <summary>
/// An effect on one channel; Handle is set while the effect is applied.
/// </summary>
internal sealed class ChannelEffect(int channel, EffectType type, int priority)
{
    public int Channel => channel;

    public EffectType Type => type;

    public int Priority => priority;

    public int Handle { get; set; }
}

/// <summary>
/// Applies and removes a session's effects.
/// </summary>
internal static class ChannelEffects
{
    public static void Apply(IReadOnlyList<ChannelEffect> effects)
    {
        foreach (var effect in effects)
        {
            effect.Handle = Bass.ChannelSetFX(effect.Channel, effect.Type, effect.Priority);
        }
    }

    public static void Remove(IReadOnlyList<ChannelEffect> effects)
    {
        foreach (var effect in effects)
        {
            if (effect.Handle != 0)
            {
                Bass.ChannelRemoveFX(effect.Channel, effect.Handle);
                effect.Handle = 0;
            }
        }
    }
}
