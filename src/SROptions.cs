/*
 * Declares the settings shown by a debug options panel as properties of one SROptions object. Each
 * property reads or writes a static value on EyeRecognizer, NorbenoApp, GestureRecognizer,
 * AnimationSupportExtensions, SubZero or ArnoDorian, so changing a property changes that live
 * setting directly. The nested attributes and the Category attributes attach a label, group, step
 * and range to each member. The class stores no setting itself; a value set here is read back
 * through the same static member.
 */
#region

using System;
using System.ComponentModel;
using SRDebugger.Services;
using MelneNia;
using MelneNia.Masks;
using UnityEngine;
using Debug = System.Diagnostics.Debug;

#endregion

/// <summary>
/// Every property forwards to static state, so any SROptions instance reads and writes the same
/// values; Current just gives one shared instance.
/// </summary>
public class SROptions {
    /// <summary>
    /// Inside SROptions, [DisplayName] binds to this nested type rather than
    /// System.ComponentModel.DisplayNameAttribute, because C# looks up the enclosing class's
    /// members before imported namespaces.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class DisplayNameAttribute : Attribute {
        public readonly string Name;

        public DisplayNameAttribute(string name) {
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class SortAttribute : Attribute {
        /// <summary>
        /// Holds the priority exactly as passed; nothing in this class compares or orders by it.
        /// </summary>
        public readonly int SortPriority;

        public SortAttribute(int priority) {
            SortPriority = priority;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IncrementAttribute : Attribute {
        /// <summary>
        /// A double, so integer and fractional steps share one type; [Increment(5)] on an int
        /// property is stored as 5.0.
        /// </summary>
        public readonly double Increment;

        public IncrementAttribute(double increment) {
            Increment = increment;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NumberRangeAttribute : Attribute {
        public readonly double Max;
        public readonly double Min;

        public NumberRangeAttribute(double min, double max) {
            Min = min;
            Max = max;
        }
    }
    /// <summary>
    /// Created once when the type is first used and never replaced.
    /// </summary>
    private static readonly SROptions _current = new SROptions();

    /// <summary>
    /// Nothing in this class raises the event except OnPropertyChanged; the property setters
    /// forward values without calling it.
    /// </summary>
    public event SROptionsPropertyChanged PropertyChanged;

    public static SROptions Current {
        get { return _current; }
    }

    /// <summary>
    /// Does nothing when there are no subscribers; otherwise it passes this instance and the given
    /// name to each handler.
    /// </summary>
    public void OnPropertyChanged(string propertyName) {
        if (PropertyChanged != null)
            PropertyChanged(this, propertyName);
    }
    #region Eyes
        [Category("Eyes")]
        [DisplayName("# of Eyes")]
        public int EyeCount {
            get {
                return EyeRecognizer.EyeCount;
            }
        }
    
        [Category("Eyes")]
        [DisplayName("Database")]
        public EyeDatabase EyeDatabase {
            get {
                return EyeRecognizer.DatabaseToUse;
            }
            set {
                EyeRecognizer.DatabaseToUse = value;
            }
        }
    
        [Category("Eyes")]
        [DisplayName("Crop?")]
        public bool CropToEyes {
            get {
                return EyeRecognizer.CropToEyes;
            }
            set {
                EyeRecognizer.CropToEyes = value;
            }
        }
    
        [Category("Debug")]
        [DisplayName("Display CVData")]
        public bool DisplayCVData {
                get {
                    return NorbenoApp.ShowCVCamera;
                }
                set {
                    NorbenoApp.ShowCVCamera = value;
                }
        }
    
        /// <summary>
        /// The range and step are doubles while the property is a float; a value of 0.1 reaches
        /// NorbenoApp.CVScale as 0.1f.
        /// </summary>
        [Category("Debug")]
        [DisplayName("Scale")]
        [NumberRange(0.100, 1.500)]
            [Increment(0.1)]
        public float CVScale {
                get {
                    return NorbenoApp.CVScale;
                }
                set {
                    NorbenoApp.CVScale = value;
                }
        }
    
        /// <summary>
        /// The statistics below are getter-only views of NorbenoApp's running values.
        /// </summary>
        [Category("Debug")]
        [DisplayName("Mean")]
        public float Average {
                get {
                    return NorbenoApp.AverageY;
                }
        }
    
        [Category("Debug")]
        [DisplayName("StdDev")]
        public float StdDev {
                get {
                    return NorbenoApp.StdDevY;
                }
        }
    
        [Category("Debug")]
        [DisplayName("% StdDev")]
        public float StdDev2 {
                get {
                    return NorbenoApp.StdDev2Y;
                }
        }
    
        [Category("Debug")]
        [DisplayName("Variance")]
        public float Variance {
                get {
                    return NorbenoApp.VarianceY;
                }
        }
    
        /// <summary>
        /// A parameterless method, which the panel offers as an action. It calls
        /// NorbenoApp.ResetSum, whose running values the Mean, StdDev and Variance entries
        /// display.
        /// </summary>
        [Category("Debug")]
        [DisplayName("Zerar Media")]
        public void ResetAverage() {
            NorbenoApp.ResetSum();
        }
    #endregion
    #region Boca
        [Category("Boca")]
        [DisplayName("Reconhecer?")]
        public bool EnableBoca {
                get {
                    return GestureRecognizer.IsMouthGestureEnabled;
                }
                set {
                    GestureRecognizer.IsMouthGestureEnabled = value;
                }
        }
    
        /// <summary>
        /// Filed under "Gesto" rather than "Boca" because it sets NorbenoApp.TimeToConfirmGesture,
        /// which is not specific to the mouth. The 5–1000 ms range is 0.005–1 s.
        /// </summary>
        [Category("Gesto")]
        [DisplayName("Tempo (ms)")]
            [NumberRange(5, 1000)]
        [Increment(5)]
        public int TimeToConfirmMouth {
                get {
                    // Converts stored seconds to whole milliseconds and truncates toward zero:
                    // 0.25 s becomes 250.
                    return (int)(NorbenoApp.TimeToConfirmGesture * 1000);
                }
                set {
                    // Float division keeps the fraction; integer division by 1000 would make every
                    // value below 1000 zero. 250 becomes 0.25f.
                    NorbenoApp.TimeToConfirmGesture = value / 1000.0f;
                }
        }
            
        [Category("Boca")]
        [DisplayName("Boca/Olhos")]
        [NumberRange(0.0, 3.0)]
        [Increment(0.05)]
        public float MouthScale {
                get {
                    return GestureRecognizer.MouthThreshold;
                }
                set {
                    GestureRecognizer.MouthThreshold = value;
                }
        }
        
        [Category("Boca")]
        [DisplayName("Pontos usados")]
        [NumberRange(1, 3)]
        [Increment(1)]
        public int MouthPoints {
                get {
                    return GestureRecognizer.MinMouthConfirmations;
                }
                set {
                    GestureRecognizer.MinMouthConfirmations = value;
                }
        }
        /// <summary>
        /// Filed under "Gesto" next to TimeToConfirmMouth because it sets
        /// NorbenoApp.NumberOfConfirmations, not a mouth-specific field.
        /// </summary>
        [Category("Gesto")]
        [DisplayName("Confirmações")]
            [NumberRange(2, 10)]
        [Increment(1)]
        public int NumberOfConfirmations {
                get {
                    return NorbenoApp.NumberOfConfirmations;
                }
                set {
                    NorbenoApp.NumberOfConfirmations = value;
                }
        }
    #endregion
    #region Sobrancelha
        [Category("Sobrancelha")]
        [DisplayName("Reconhecer?")]
        public bool EnableSobrancelha {
                get {
                    return GestureRecognizer.IsEyebrowGestureEnabled;
                }
                set {
                    GestureRecognizer.IsEyebrowGestureEnabled = value;
                }
        }
        
        [Category("Sobrancelha")]
        [DisplayName("Sobrancelha/Olhos")]
        [NumberRange(0.0, 1.0)]
        [Increment(0.05)]
        public float EyebrowScale {
                get {
                    return GestureRecognizer.EyebrowThreshold;
                }
                set {
                    GestureRecognizer.EyebrowThreshold = value;
                }
        }
            
        [Category("Sobrancelha")]
        [DisplayName("Pontos usados")]
        [NumberRange(1, 4)]
        [Increment(1)]
        public int EyebrowConfirmations {
                get {
                    return GestureRecognizer.MinEyebrowConfirmations;
                }
                set {
                    GestureRecognizer.MinEyebrowConfirmations = value;
                }
        }
    #endregion
    #region Video
        [Category("Video")]
        [DisplayName("Scale")]
        [NumberRange(0, 500)]
        [Increment(1)]
        public float VideoScale {
            get {
                return AnimationSupportExtensions.VideoScale;
            }
            set {
                AnimationSupportExtensions.VideoScale = value;
            }
        }
    #endregion
        
    #region SubZero
        [Category("Sub-Zero")]
        [DisplayName("Scale")]
        [NumberRange(1, 200)]
        [Increment(1)]
        public float SubZeroScale {
            get {
                return SubZero.Scale;
            }
            set {
                SubZero.Scale = value;
            }
        }

        [Category("Sub-Zero")]
        [DisplayName("zIndex")]
        [NumberRange(-1000, 1000)]
        [Increment(10)]
        public float SubZeroZIndex {
            get {
                return SubZero.zIndex;
            }
            set {
                SubZero.zIndex = value;
            }
        }

        [Category("Sub-Zero")]
        [DisplayName("Use local rotation?")]
        public bool SubZeroUseLocalRotation {
            get {
                return SubZero.useLocalRotation;
            }
            set {
                SubZero.useLocalRotation = value;
            }
        }

        [Category("Sub-Zero")]
        [DisplayName("Tween rotation?")]
        public bool SubZeroUseTweenAnimation {
            get {
                return SubZero.useTweenRotation;
            }
            set {
                SubZero.useTweenRotation = value;
            }
        }

        [Category("Sub-Zero")]
        [DisplayName("Rotate Mask?")]
        public bool SubZeroRotate {
            get {
                return SubZero.useRotation;
            }
            set {
                SubZero.useRotation = value;
            }
        }
        #endregion
        
    #region ArnoDorian
        [Category("Arno Dorian")]
        [DisplayName("Scale")]
        [NumberRange(1, 200)]
        [Increment(1)]
        public float ArnoScale {
            get {
                return ArnoDorian.Scale;
            }
            set {
                ArnoDorian.Scale = value;
            }
        }
        

        [Category("Arno Dorian")]
        [DisplayName("zIndex")]
        [NumberRange(-1000, 1000)]
        [Increment(10)]
        public float ArnoDorianZIndex {
            get {
                return ArnoDorian.zIndex;
            }
            set {
                ArnoDorian.zIndex = value;
            }
        }
        #endregion
}
