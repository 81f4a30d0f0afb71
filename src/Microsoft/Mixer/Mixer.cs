/*
 * Declares Mixer interactivity types: public enums for control properties, event kinds,
 * participant states, interactivity states and logging levels, plus internal structs that hold
 * per-control input state. The button count struct keeps three sets of down, press and up counts
 * (previous, current and next), and each set has its own transaction ID. The mouse button struct
 * likewise keeps current and next flags. None of the enums sets explicit values, so each member's
 * integer is its position counting from zero.
 */
using Microsoft.Mixer;
using SharpRaven.Logging;
using Newtonsoft.Json.Converters;
using SharpRaven.Data;
using UnityEngine;
using UnityEngine.UI;
using System.Net.Mime;

namespace Microsoft.Mixer {
   public enum InteractiveControlProperty {
      Text,
      BackgroundColor,
      BackgroundImage,
      TextColor,
      TextSize,
      BorderColor,
      FocusColor,
      AccentColor,
   }
   
   public enum InteractiveEventType {
      Unknown,
      Error,
      InteractivityStateChanged,
      ParticipantStateChanged,
      Button,
      Joystick,
      MouseButton,
      Coordinates,
      TextInput
   }

   public enum InteractiveParticipantState {
      Joined,
      InputDisabled,
      Left
   }

   /// <summary>
   /// Inserting or reordering members shifts the integers of every later member; for example,
   /// InteractivityEnabled is currently 6.
   /// </summary>
   public enum InteractivityState {
      NotInitialized,
      Initializing,
      ShortCodeRequired,
      Initialized,
      InteractivityDisabled,
      InteractivityPending,
      InteractivityEnabled
   }

   public enum LoggingLevel {
      None,
      Minimal,
      Verbose
   }

   internal struct _InternalButtonCountState {
      internal uint PreviousCountOfButtonDownEvents;
      internal uint PreviousCountOfButtonPressEvents;
      internal uint PreviousCountOfButtonUpEvents;
      internal uint CountOfButtonDownEvents;
      internal uint CountOfButtonPressEvents;
      internal uint CountOfButtonUpEvents;
      internal uint NextCountOfButtonDownEvents;
      internal uint NextCountOfButtonPressEvents;
      internal uint NextCountOfButtonUpEvents;
      internal string PreviousTransactionID;
      internal string TransactionID;
      internal string NextTransactionID;
   }

   internal struct _InternalButtonState {
      internal bool IsDown;
      internal bool IsPressed;
      internal bool IsUp;
      internal _InternalButtonCountState ButtonCountState;
   }

   /// <summary>
   /// Keeps a separate slot for an object, bool, double and string value, with type holding one of
   /// Unknown, Boolean, Number or String.
   /// </summary>
   internal struct _InternalControlPropertyMetaData {
      public object objectValue;
      public bool boolValue;
      public double numberValue;
      public string stringValue;
      public _KnownControlPropertyPrimitiveTypes type;
   }

   internal struct _InternalJoystickState {
      internal double X;
      internal double Y;
      internal int countOfUniqueJoystickInputs;
   }

   internal struct _InternalMouseButtonState {
      internal bool IsDown;
      internal bool IsPressed;
      internal bool IsUp;
      internal bool NextIsDown;
      internal bool NextIsPressed;
      internal bool NextIsUp;
   }

   internal enum _KnownControlPropertyPrimitiveTypes {
      Unknown,
      Boolean,
      Number,
      String
   }
}
