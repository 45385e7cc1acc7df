/*
 * Defines the contract for an animation event and its helpers. An event is IComparable so it can
 * be ordered, names a target property and value type, and carries from and to CalcEngine
 * expressions, each with its own helper array.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Interop;

using NEAT;
using PrinoZa;
using MaestroLibrary;
using MaestroLibrary.Sequencing;
using NEATVisuals;
using IntervalTreeLib;
using Toub.Sound.Midi;
using CalcEngine;

namespace NEATVisuals
{
    public interface iAnimationEvent : IComparable
    {
        Type AnimationDataType { get; }
        /// <summary>
        /// Takes the target DependencyObject and returns a WPF AnimationTimeline for it.
        /// </summary>
        AnimationTimeline AnimationTimelineEvent(DependencyObject dObject);
        bool unlockPropertyForObject(UIElement dObject);
        string Property { get; }
        iAnimeEventHelper[] ToHelpers { get; }
        iAnimeEventHelper[] FromHelpers { get; }
        CalcEngine.Expression ToExpression { get; }
        CalcEngine.Expression FromExpression { get; }
    }
    public interface iAnimeEventHelper
    {
        /// <summary>
        /// Receives a DependencyObject to use when resolving the object.
        /// </summary>
        object getObject(DependencyObject defaultObject);
        string VariablePropertyName { get; }
        string PropertyName { get; }
        DependencyObject DependentObject { get; }
    }
}
