/*
 * Builds derived record data sources that stand for arithmetic expressions over other record data
 * sources. Each class wraps one or two input sources, takes a reference on each when constructed
 * or deserialized, and releases it in dispose. Asked for a record, each source fetches its inputs'
 * records and wraps them in a CompositeRecord with a compute function. Names are assembled from
 * the inputs' names plus operator text, and each fetched input reference is released after use.
 * The two-operand class checks linearity through QuestionablyLinear to choose between its first
 * operand's format and a fixed format of its own.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
namespace DalleZo.Avalanche.RecordFunctions
{
    /// <summary>
    /// Common base for the expression sources: it supplies the reference-release helpers, the
    /// linearity test and a virtual deserialization hook that the subclasses extend to restore
    /// their input references.
    /// </summary>
    [Serializable]
    public abstract class ArithmeticResultRecordDataSource : RefCountedImpl, RecordDataSource, DalleZo.Utility.Undo.DomObject, System.Runtime.Serialization.IDeserializationCallback
    {
        public abstract Record GetRecord();
        public abstract LiveFormatDef GetFormatDef();
        public abstract ErgonomicName GetErgonomicName();
        public abstract TimeZoneOffset GetTimeZoneOffset();
        public ArithmeticResultRecordDataSource() { }
        /// <summary>
        /// Used by the serialization constructors below, which all pass 0.
        /// </summary>
        protected ArithmeticResultRecordDataSource(int forcedRefCount) : base(forcedRefCount) { }
        protected override void dispose() { }
        /// <summary>
        /// Forwards to the virtual hook so a subclass can add work by overriding OnDeserialization
        /// rather than re-implementing the interface.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(Object sender) { OnDeserialization(); }
        protected virtual void OnDeserialization() { }
        /// <summary>
        /// Releases in argument order; a null argument throws at that point and leaves the later
        /// arguments unreleased.
        /// </summary>
        protected static void DecrementRefCounts(RefCounted c1, RefCounted c2)
        {
            c1.DecrementRefCount();
            c2.DecrementRefCount();
        }
        protected static void DecrementRefCounts(RefCounted c1, RefCounted c2, RefCounted c3)
        {
            c1.DecrementRefCount();
            c2.DecrementRefCount();
            c3.DecrementRefCount();
        }
        protected static void DecrementRefCounts(RefCounted c1, RefCounted c2, RefCounted c3, RefCounted c4)
        {
            c1.DecrementRefCount();
            c2.DecrementRefCount();
            c3.DecrementRefCount();
            c4.DecrementRefCount();
        }
        /// <summary>
        /// A source that does not implement QuestionablyLinear counts as linear; otherwise its own
        /// IsLinear decides, so a plain source gives true and a product of two sources gives false.
        /// </summary>
        protected bool IsDataSourceLinear(RecordDataSource ds)
        {
            return !(ds is QuestionablyLinear) || ((ds as QuestionablyLinear).IsLinear);
        }
    }

    /// <summary>
    /// Exposes its input's record and name unchanged, but reports a format built from a given
    /// decimal count in place of the input's format.
    /// </summary>
    [Serializable]
    internal class FormatDefOverrideRecordDataSource : ArithmeticResultRecordDataSource, ISerializable, IDeserializationCallback
    {
        private RecordDataSource myInput;
        private int myDecimalPlaces;
        /// <summary>
        /// Only the input and the decimal count are written out, so both constructors rebuild this
        /// format from myDecimalPlaces.
        /// </summary>
        [NonSerialized]
        private LiveFormatDef myLiveFormatDef;

        public FormatDefOverrideRecordDataSource(RecordDataSource input, int decimalPlaces)
        {
            myInput = input;
            myInput.IncrementRefCount();
            myDecimalPlaces = decimalPlaces;
            myLiveFormatDef = new SimpleLiveFormatDef(FormatDefinition.Create(myDecimalPlaces, 1, 1), StatusCode.NORMAL);
        }

        /// <summary>
        /// No reference is taken here because objects read with GetValue may not be fully
        /// deserialized yet; OnDeserialization takes it once the graph is complete, matching the
        /// IncrementRefCount of the normal constructor so dispose stays balanced.
        /// </summary>
        public FormatDefOverrideRecordDataSource(SerializationInfo info, StreamingContext context)
            : base(0)
        {
            myInput =
                (RecordDataSource)info.GetValue(
                    "myInput", typeof(Object));
            myDecimalPlaces = info.GetInt32(
                "myDecimalPlaces");
            myLiveFormatDef = new SimpleLiveFormatDef(FormatDefinition.Create(myDecimalPlaces, 1, 1), StatusCode.NORMAL);
        }
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("myInput", myInput);
            info.AddValue("myDecimalPlaces", myDecimalPlaces);
        }

        public override ErgonomicName GetErgonomicName()
        {
            ErgonomicName inputErgonomicName = myInput.GetErgonomicName();
            // The compound name holds only the input's name, so this source is named exactly like
            // its input.
            CompoundErgonomicName name = new CompoundErgonomicName();
            name.Append(inputErgonomicName);
            // The fetched name is released once appended; the new compound name is the caller's to
            // release.
            inputErgonomicName.DecrementRefCount();
            return name;
        }

        public override Record GetRecord()
        {
            Record inputRec = myInput.GetRecord();
            // The input record is the only element of the composite, combined with
            // PlusFunction.Instance.
            Record convertedRecord = new CompositeRecord(
                new Record[] { inputRec }, RecordFunctions.PlusFunction.Instance);
            inputRec.DecrementRefCount();
            return convertedRecord;
        }

        public override LiveFormatDef GetFormatDef()
        {
            // Each caller gets its own reference, so a caller's release never drops the reference
            // this instance keeps until dispose.
            myLiveFormatDef.IncrementRefCount();
            return myLiveFormatDef;
        }

        public override TimeZoneOffset GetTimeZoneOffset()
        {
            return myInput.GetTimeZoneOffset();
        }

        protected override void dispose()
        {
            base.dispose();
            myInput.DecrementRefCount();
            myLiveFormatDef.DecrementRefCount();
        }

        void IDeserializationCallback.OnDeserialization(Object sender)
        {
            OnDeserialization();
        }

        protected override void OnDeserialization()
        {
            base.OnDeserialization();
            // Restores the reference that the normal constructor takes and dispose gives back.
            myInput.IncrementRefCount();
        }
    }
    
    /// <summary>
    /// Combines two input sources with an operator: myComputeFunction computes the record, while
    /// the operator character only drives the name and the linearity test, so the caller must pass
    /// a character and a function that agree.
    /// </summary>
    [Serializable]
    public class BinaryOperationResultRecordDataSource : ArithmeticResultRecordDataSource, QuestionablyLinear, ISerializable, IDeserializationCallback 
    {
        private RecordDataSource myOperand1;
        private RecordDataSource myOperand2;
        private char myOperator;
        private RecordComputeFunction myComputeFunction;
        [NonSerialized]
        private LiveFormatDef myLiveFormatDef;

        public BinaryOperationResultRecordDataSource(RecordDataSource op1, RecordDataSource op2, char op, RecordComputeFunction computeFunction)
        {
            myOperand1 = op1;
            myOperand2 = op2;
            myOperator = op;
            myComputeFunction = computeFunction;
            myOperand1.IncrementRefCount();
            myOperand2.IncrementRefCount();
            // The fixed format used when the operation is not linear, built once and shared by
            // every non-linear GetFormatDef call.
            myLiveFormatDef = new SimpleLiveFormatDef(FormatDefinition.Create(2,1,1), StatusCode.NORMAL);
        }

        public BinaryOperationResultRecordDataSource(SerializationInfo info, StreamingContext context)
            : base(0)
        {
            myOperand1 =
                (RecordDataSource)info.GetValue(
                    "myOperand1", typeof(Object));
            myOperand2 =
                (RecordDataSource)info.GetValue(
                    "myOperand2", typeof(Object));
            myOperator = info.GetChar("myOperator");
            myComputeFunction =
                (RecordComputeFunction)info.GetValue(
                    "myComputeFunction", typeof(Object));
            myLiveFormatDef = new SimpleLiveFormatDef(FormatDefinition.Create(2, 1, 1), StatusCode.NORMAL);
        }
        public virtual void GetObjectData(
            SerializationInfo info, StreamingContext context)
        {
            info.AddValue("myOperand1", myOperand1);
            info.AddValue("myOperand2", myOperand2);
            info.AddValue("myOperator", myOperator);
            info.AddValue("myComputeFunction", myComputeFunction);
        }

        public bool IsLinear 
        {
            get 
            {
                // Multiplication or division is never linear; otherwise the result is linear only
                // if both operands are, so a + b over plain sources is linear, while a + (c * d)
                // is not.
                if (myOperator == '*' || myOperator == '/') return false;
                return IsDataSourceLinear(myOperand1) && IsDataSourceLinear(myOperand2);
            }
        }

        public override ErgonomicName GetErgonomicName()
        {
            ErgonomicName inputName1 = myOperand1.GetErgonomicName();
            ErgonomicName inputName2 = myOperand2.GetErgonomicName();
            // For operator '+' and names a and b this yields "a + b", with single spaces around
            // the operator.
            ErgonomicName result = new CompoundErgonomicName()
                .Append(inputName1)
                .Append(" " + myOperator + " ")
                .Append(inputName2);
            DecrementRefCounts(inputName1, inputName2);
            return result;
        }

        public override TimeZoneOffset GetTimeZoneOffset()
        {
            // The result takes its time zone offset from the first operand only.
            TimeZoneOffset offset = myOperand1.GetTimeZoneOffset();
              
              return offset;

        }

        public override LiveFormatDef GetFormatDef()
        {
            // A linear result passes on the first operand's format and that reference as is;
            // otherwise, as for a / b, the shared two-decimal format goes out with an added
            // reference.
            if (IsLinear) return myOperand1.GetFormatDef();
            myLiveFormatDef.IncrementRefCount();
            return myLiveFormatDef;
        }

        public override Record GetRecord()
        {
            Record inputRec1 = myOperand1.GetRecord();
            Record inputRec2 = myOperand2.GetRecord();
            // The records are passed in operand order, first then second, which is the order the
            // compute function receives them in.
            Record convertedRecord = new CompositeRecord(
                new Record[] { inputRec1, inputRec2 }, myComputeFunction);
            DecrementRefCounts(inputRec1, inputRec2);
            return convertedRecord;
        }
        protected override void dispose()
        {
            base.dispose();
            myOperand1.DecrementRefCount();
            myOperand2.DecrementRefCount();
            myLiveFormatDef.DecrementRefCount();
        }

        void IDeserializationCallback.OnDeserialization(Object sender)
        {
            OnDeserialization();
        }

        protected override void OnDeserialization()
        {
            base.OnDeserialization();
            myOperand1.IncrementRefCount();
            myOperand2.IncrementRefCount();
        }

        public RecordDataSource Operand1 { get { return myOperand1; } }
        public RecordDataSource Operand2 { get { return myOperand2; } }
        public char Operator { get { return myOperator; } }
        public RecordComputeFunction ComputeFunction { get { return myComputeFunction; } }
    }

    /// <summary>
    /// Combines one input source with a numeric constant, keeping a flag for which side of the
    /// operator the constant stands on; it has no format of its own and uses plain field
    /// serialization.
    /// </summary>
    [Serializable]
    public class BinaryOperationResultRecordDataSource2 : ArithmeticResultRecordDataSource, QuestionablyLinear, IDeserializationCallback
    {
        private RecordDataSource myOperand;
        private char myOperator;
        private double myConstant;
        private RecordComputeFunction myComputeFunction;
        /// <summary>
        /// Decides only where the constant appears in the name, left or right of the operator.
        /// </summary>
        private ExpressionFunctions.ParameterPosition myParameterPosition;

        public BinaryOperationResultRecordDataSource2(RecordDataSource input, double constant, char op, 
            RecordComputeFunction computeFunction, ExpressionFunctions.ParameterPosition constantPos)
        {
            myOperand = input;
            myOperator = op;
            myComputeFunction = computeFunction;
            myParameterPosition = constantPos;
            myConstant = constant;
            myOperand.IncrementRefCount();
        }

        public bool IsLinear 
        {
            get 
            {
                return IsDataSourceLinear(myOperand);
            }
        }

        public override ErgonomicName GetErgonomicName()
        {
            ErgonomicName inputName = myOperand.GetErgonomicName();
            CompoundErgonomicName result = new CompoundErgonomicName();
            // With constant 2.5, operator '*' and input name p this gives "2.5 * p" when the
            // constant is on the left and "p * 2.5" otherwise; the invariant culture keeps the
            // decimal point regardless of locale.
            if (myParameterPosition == ExpressionFunctions.ParameterPosition.Left)
                result.Append(myConstant.ToString(CultureInfo.InvariantCulture) + ' ' + myOperator + ' ')
                .Append(inputName);
            else
                result.Append(inputName)
                    .Append(" " + myOperator + ' ' + myConstant.ToString(CultureInfo.InvariantCulture));
            inputName.DecrementRefCount();
            return result;
        }

        public override TimeZoneOffset GetTimeZoneOffset()
        {

            TimeZoneOffset offset = myOperand.GetTimeZoneOffset();

            return offset;
        }

        public override LiveFormatDef GetFormatDef()
        {
            // The operand's format is passed on directly, so the caller releases the reference the
            // operand handed out.
            return myOperand.GetFormatDef();
        }

        public override Record GetRecord()
        {
            Record inputRec = myOperand.GetRecord();
            // Only the operand's record goes into the composite; myComputeFunction receives it as
            // its sole input.
            Record convertedRecord = new CompositeRecord(
                new Record[] { inputRec }, myComputeFunction);
            inputRec.DecrementRefCount();
            return convertedRecord;
        }
        protected override void dispose()
        {
            base.dispose();
            myOperand.DecrementRefCount();
        }

        void IDeserializationCallback.OnDeserialization(Object sender)
        {
            OnDeserialization();
        }

        protected override void OnDeserialization()
        {
            base.OnDeserialization();
            myOperand.IncrementRefCount();
        }

        public RecordDataSource Operand { get { return myOperand; } }
        public char Operator { get { return myOperator; } }
        public double Constant { get { return myConstant;} }
    }
    
    /// <summary>
    /// Negates one input source: the name gets a leading minus and the record is combined with
    /// MinusFunction.Instance.
    /// </summary>
    [Serializable]
    internal class UnaryMinusResultRecordDataSource : ArithmeticResultRecordDataSource, QuestionablyLinear, IDeserializationCallback
    {
        private RecordDataSource myOperand;

        public UnaryMinusResultRecordDataSource(RecordDataSource input)
        {
            myOperand = input;
            myOperand.IncrementRefCount();
        }

        public bool IsLinear 
        {
            get 
            {
                return IsDataSourceLinear(myOperand);
            }
        }

        public override ErgonomicName GetErgonomicName()
        {
            ErgonomicName inputName = myOperand.GetErgonomicName();
            CompoundErgonomicName result = new CompoundErgonomicName();
            // For input name p the result is "-p", with no space after the minus.
            result.Append("-").Append(inputName);
            inputName.DecrementRefCount();
            return result;
        }

        public override TimeZoneOffset GetTimeZoneOffset()
        {
            TimeZoneOffset offset = myOperand.GetTimeZoneOffset();

            return offset;

        }

        public override LiveFormatDef GetFormatDef()
        {
            return myOperand.GetFormatDef();
        }

        public override Record GetRecord()
        {
            Record inputRec = myOperand.GetRecord();
            Record convertedRecord = new CompositeRecord(
                new Record[] { inputRec }, RecordFunctions.MinusFunction.Instance);
            inputRec.DecrementRefCount();
            return convertedRecord;
        }
        protected override void dispose()
        {
            base.dispose();
            myOperand.DecrementRefCount();
        }

        protected override void OnDeserialization()
        {
            base.OnDeserialization();
            myOperand.IncrementRefCount();
        }

        void IDeserializationCallback.OnDeserialization(Object sender)
        {
            OnDeserialization();
        }
    }
    
    /// <summary>
    /// Wraps one input source in parentheses for naming; the record, format, time zone offset and
    /// linearity all come from the input.
    /// </summary>
    [Serializable]
    internal class ParenthesisRecordDataSource : ArithmeticResultRecordDataSource, QuestionablyLinear, IDeserializationCallback
    {
        private RecordDataSource myOperand;

        public ParenthesisRecordDataSource(RecordDataSource input)
            : base()
        {
            myOperand = input;
            myOperand.IncrementRefCount();
        }

        public bool IsLinear 
        {
            get 
            {
                return IsDataSourceLinear(myOperand);
            }
        }

        public override ErgonomicName GetErgonomicName()
        {
            ErgonomicName inputName = myOperand.GetErgonomicName();
            CompoundErgonomicName result = new CompoundErgonomicName();
            // For input name a + b the result is "(a + b)".
            result.Append("(").Append(inputName).Append(")");
            inputName.DecrementRefCount();
            return result;
        }

        public override TimeZoneOffset GetTimeZoneOffset()
        {
            TimeZoneOffset offset = myOperand.GetTimeZoneOffset();

            return offset;
        }

        public override LiveFormatDef GetFormatDef()
        {
            return myOperand.GetFormatDef();
        }

        public override Record GetRecord()
        {
            Record inputRec = myOperand.GetRecord();
            // Uses the same PlusFunction.Instance wrapping as the format override source, so
            // grouping does not change how the record is composed.
            Record convertedRecord = new CompositeRecord(
                new Record[] { inputRec }, RecordFunctions.PlusFunction.Instance);
            inputRec.DecrementRefCount();
            return convertedRecord;
        }
        protected override void dispose()
        {
            base.dispose();
            myOperand.DecrementRefCount();
        }
        protected override void OnDeserialization()
        {
            base.OnDeserialization();
            myOperand.IncrementRefCount();
        }

        void IDeserializationCallback.OnDeserialization(Object sender)
        {
            OnDeserialization();
        }
    }
}
