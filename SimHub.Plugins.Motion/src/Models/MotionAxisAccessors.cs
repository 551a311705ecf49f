/*
 * Builds compiled delegates once, from expression trees, that read, write, add, copy, compare,
 * clear and list each MotionAxis value on motion state objects. Each enum member is tied by name
 * to a property of the same name on both IMotionState and MotionStateBase. The static constructor
 * builds AxisAccessors first, and every other builder loops over it, so the delegates cover the
 * same axes in the same order. After that, the per-axis work runs as direct delegate calls with no
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Models;

    public static class MotionAxisAccessors
    {
        /// <summary>
        /// Per-axis getter that reads from any IMotionState and setter that writes to a
        /// MotionStateBase, both compiled once and keyed by axis.
        /// </summary>
        public static readonly Dictionary<MotionAxis, (Func<IMotionState, double> Getter, Action<MotionStateBase, double> Setter)> AxisAccessors;

        /// <summary>
        /// Called as (target, source, gain), it does target.Axis += source.Axis * gain for every
        /// axis.
        /// </summary>
        public static readonly Action<MotionStateBase, IMotionState, double> AddDelegate;

        public static readonly Action<MotionStateBase, IMotionState> CopyDelegate;

        public static readonly Func<MotionStateBase, IMotionState, bool> AreEqualDelegate;

        public static readonly Func<MotionStateBase, IMotionState, bool> AreEqualWithoutFansDelegate;

        /// <summary>
        /// Returns a new array of (axis, value) pairs, one per axis, in AxisAccessors enumeration
        /// order.
        /// </summary>
        public static readonly Func<IMotionState, KeyValuePair<MotionAxis, double>[]> GetAllAxisDelegate;

        /// <summary>
        /// Called as (state, axis, value), it adds value to the one named axis property and throws
        /// InvalidOperationException for an axis with no case.
        /// </summary>
        public static readonly Action<MotionStateBase, MotionAxis, double> AddToAxisDelegate;

        public static readonly Action<MotionStateBase> ClearDelegate;

        static MotionAxisAccessors()
        {
            // Must run first, because each later builder iterates AxisAccessors and would hit a
            // null dictionary otherwise. Any exception here surfaces to callers as a
            // TypeInitializationException on first use of the class.
            AxisAccessors = BuildAccessors();
            AddDelegate = BuildAddDelegate();
            CopyDelegate = BuildCopyDelegate();
            AreEqualDelegate = BuildAreEqualDelegate();
            AreEqualWithoutFansDelegate = BuildAreEqualWithoutFansDelegate();
            GetAllAxisDelegate = BuildGetAllAxisDelegate();
            ClearDelegate = BuildClearDelegate();
            AddToAxisDelegate = BuildAddToAxisDelegate();
        }
		
        /// <summary>
        /// Compiles a switch over the axis argument with one case per axis, each doing property +=
        /// value. For example, an axis at 1.0 called with 0.5 becomes 1.5.
        /// </summary>
        private static Action<MotionStateBase, MotionAxis, double> BuildAddToAxisDelegate()
        {
            var stateParam = Expression.Parameter(typeof(MotionStateBase), "state");
            var axisParam = Expression.Parameter(typeof(MotionAxis), "axis");
            var valueParam = Expression.Parameter(typeof(double), "value");

            var cases = new List<SwitchCase>();

            foreach (var kvp in AxisAccessors)
            {
                var axis = kvp.Key;
                var axisName = axis.ToString();

                var prop = typeof(MotionStateBase).GetProperty(axisName);
                if (prop == null)
                    continue; // skip missing props

                var propAccess = Expression.Property(stateParam, prop);
                // Expression.Add and Expression.Assign require the property to be double and
                // writable, or building fails when the type is initialised.
                var addExpr = Expression.Add(propAccess, valueParam);
                var assignExpr = Expression.Assign(propAccess, addExpr);

                var switchCase = Expression.SwitchCase(assignExpr, Expression.Constant(axis));
                cases.Add(switchCase);
            }

            var expr = Expression.Constant("Unsupported MotionAxis", typeof(string));
            var throwExpr = Expression.Throw(Expression.New(typeof(InvalidOperationException).GetConstructor(new[] { typeof(string) })!, expr));
            // The switch has a void result and uses the throw expression as its default, so an
            // axis value outside the cases throws instead of doing nothing.
            var switchDefault = Expression.Switch(typeof(void), axisParam, throwExpr, null, cases);

            var lambda = Expression.Lambda<Action<MotionStateBase, MotionAxis, double>>(Expression.Block(switchDefault), stateParam, axisParam, valueParam);

            return lambda.Compile();
        }

        /// <summary>
        /// Compiles one block that assigns 0.0 to every axis property of the target in a single
        /// call.
        /// </summary>
        private static Action<MotionStateBase> BuildClearDelegate()
        {
            var stateParam = Expression.Parameter(typeof(MotionStateBase), "target");

            var propAssignments = new List<Expression>();

            foreach (var kvp in AxisAccessors)
            {
                var axis = kvp.Key;
                var axisName = axis.ToString();
                var prop = typeof(MotionStateBase).GetProperty(axisName);
                if (prop == null)
                    throw new InvalidOperationException($"Property '{axisName}' not found.");

                var member = Expression.Property(stateParam, prop);
                var zero = Expression.Constant(0.0);
                var assign = Expression.Assign(member, zero);
                propAssignments.Add(assign);
            }

            var block = Expression.Block(propAssignments);
            var lambda = Expression.Lambda<Action<MotionStateBase>>(block, stateParam);
            return lambda.Compile();
        }
		
        /// <summary>
        /// Compiles a single array-initialiser expression, so each call allocates a fresh array
        /// with no shared buffer between callers.
        /// </summary>
        private static Func<IMotionState, KeyValuePair<MotionAxis, double>[]> BuildGetAllAxisDelegate()
        {
            var stateParam = Expression.Parameter(typeof(IMotionState), "state");
            var kvPairType = typeof(KeyValuePair<MotionAxis, double>);
            var ctor = kvPairType.GetConstructor(new[] { typeof(MotionAxis), typeof(double) });

            if (ctor == null)
                throw new InvalidOperationException("Missing KeyValuePair constructor");

            var itemsInit = new List<Expression>();

            foreach (var kvp in AxisAccessors)
            {
                var axis = kvp.Key;
                var propName = axis.ToString();

                var prop = typeof(IMotionState).GetProperty(propName);
                if (prop == null)
                    continue; // skip axis if property missing

                var propAccess = Expression.Property(stateParam, prop);
                // The axis is baked in as a constant, and only the property read happens per call.
                var newKvPair = Expression.New(ctor, Expression.Constant(axis), propAccess);
                itemsInit.Add(newKvPair);
            }

            var arrayInit = Expression.NewArrayInit(kvPairType, itemsInit);
            var lambda = Expression.Lambda<Func<IMotionState, KeyValuePair<MotionAxis, double>[]>>(arrayInit, stateParam);
            return lambda.Compile();
        }

        /// <summary>
        /// Compiles a chain of exact double == comparisons joined with AndAlso. Evaluation stops at
        /// the first axis that differs, and because NaN never equals NaN, a state holding NaN
        /// compares unequal even to itself.
        /// </summary>
        private static Func<MotionStateBase, IMotionState, bool> BuildAreEqualDelegate()
        {
            var aParam = Expression.Parameter(typeof(MotionStateBase), "a");
            var bParam = Expression.Parameter(typeof(IMotionState), "b");

            Expression? combined = null;

            foreach (var kvp in AxisAccessors)
            {
                var prop = kvp.Key.ToString();

                // The null-forgiving lookups rely on BuildAccessors having already checked that
                // both properties exist for every axis.
                var memberA = Expression.Property(aParam, typeof(MotionStateBase).GetProperty(prop)!);
                var memberB = Expression.Property(bParam, typeof(IMotionState).GetProperty(prop)!);

                var equalsExpr = Expression.Equal(memberA, memberB);
                // The first comparison seeds the chain, and each later one is ANDed on. If there
                // were no axes, combined would stay null and building the lambda would throw.
                combined = combined == null ? equalsExpr : Expression.AndAlso(combined, equalsExpr);
            }

            return Expression.Lambda<Func<MotionStateBase, IMotionState, bool>>(combined!, aParam, bParam).Compile();
        }
		
        /// <summary>
        /// Same comparison as AreEqualDelegate, except the three ExtraWind*Percent axes are left
        /// out, so two states that differ only in those values still compare equal.
        /// </summary>
        private static Func<MotionStateBase, IMotionState, bool> BuildAreEqualWithoutFansDelegate()
        {
            var aParam = Expression.Parameter(typeof(MotionStateBase), "a");
            var bParam = Expression.Parameter(typeof(IMotionState), "b");

            Expression? combined = null;

            foreach (var kvp in AxisAccessors)
            {
                if (kvp.Key == MotionAxis.ExtraWindCenterPercent || kvp.Key == MotionAxis.ExtraWindLeftPercent || kvp.Key == MotionAxis.ExtraWindRightPercent)
                {
                    continue;
                }

                var prop = kvp.Key.ToString();

                var memberA = Expression.Property(aParam, typeof(MotionStateBase).GetProperty(prop)!);
                var memberB = Expression.Property(bParam, typeof(IMotionState).GetProperty(prop)!);

                var equalsExpr = Expression.Equal(memberA, memberB);
                combined = combined == null ? equalsExpr : Expression.AndAlso(combined, equalsExpr);
            }

            return Expression.Lambda<Func<MotionStateBase, IMotionState, bool>>(combined!, aParam, bParam).Compile();
        }

        /// <summary>
        /// Compiles a block that, for each axis, does target += source * gain. For example, target
        /// 1.0, source 2.0 and gain 0.5 gives 2.0, and a gain of 0 leaves the target unchanged.
        /// </summary>
        private static Action<MotionStateBase, IMotionState, double> BuildAddDelegate()
        {
            var targetParam = Expression.Parameter(typeof(MotionStateBase), "target");
            var sourceParam = Expression.Parameter(typeof(IMotionState), "source");
            var gainParam = Expression.Parameter(typeof(double), "gain");

            var statements = new List<Expression>();

            foreach (var kvp in AxisAccessors)
            {
                var prop = kvp.Key.ToString();

                var propA = typeof(IMotionState).GetProperty(prop);
                var propB = typeof(MotionStateBase).GetProperty(prop);
                if (propA == null || propB == null)
                    throw new InvalidOperationException($"Property '{prop}' not found.");

                var sourceAccess = Expression.Property(sourceParam, propA);
                var multiply = Expression.Multiply(sourceAccess, gainParam);

                var targetAccess = Expression.Property(targetParam, propB);
                var add = Expression.Add(targetAccess, multiply);

                // Assignments run in AxisAccessors order against the current target values, so
                // passing the same object as both target and source adds each axis to itself
                // scaled by gain.
                var assign = Expression.Assign(targetAccess, add);

                statements.Add(assign);
            }

            var block = Expression.Block(statements);
            var lambda = Expression.Lambda<Action<MotionStateBase, IMotionState, double>>(block, targetParam, sourceParam, gainParam);
            return lambda.Compile();
        }

        /// <summary>
        /// Walks every MotionAxis enum value and fails fast if either type lacks a property named
        /// exactly like the value. This is the check that the other builders depend on.
        /// </summary>
        private static Dictionary<MotionAxis, (Func<IMotionState, double> Getter, Action<MotionStateBase, double> Setter)> BuildAccessors()
        {
            var dict = new Dictionary<MotionAxis, (Func<IMotionState, double>, Action<MotionStateBase, double>)>();
            var targetType = typeof(MotionStateBase);
            var sourceType = typeof(IMotionState);

            // The indexer assignment below overwrites existing keys, so enum members that share
            // one numeric value end up as a single entry.
            foreach (MotionAxis axis in Enum.GetValues(typeof(MotionAxis)))
            {
                var propName = axis.ToString();

                var sourceProp = sourceType.GetProperty(propName);
                var targetProp = targetType.GetProperty(propName);
                if (sourceProp == null || targetProp == null)
                    throw new InvalidOperationException($"Property '{propName}' not found on both IMotionState and MotionStateBase for axis {axis}.");

                var sourceParam = Expression.Parameter(typeof(IMotionState), "s");
                var sourceMember = Expression.Property(sourceParam, sourceProp);
                // Compiling with a Func<IMotionState, double> signature makes expression building
                // throw if the property is not of type double.
                var getterLambda = Expression.Lambda<Func<IMotionState, double>>(sourceMember, sourceParam).Compile();

                // A separate parameter is created for the setter, since a ParameterExpression
                // belongs to the lambda it is declared in.
                var targetParam = Expression.Parameter(targetType, "s");
                var valueParam = Expression.Parameter(typeof(double), "v");
                var targetMember = Expression.Property(targetParam, targetProp);
                var assignExpr = Expression.Assign(targetMember, valueParam);
                var setterLambda = Expression.Lambda<Action<MotionStateBase, double>>(assignExpr, targetParam, valueParam).Compile();

                dict[axis] = (getterLambda, setterLambda);
            }

            return dict;
        }

        /// <summary>
        /// Compiles a block that assigns each axis value from source to target, overwriting every
        /// axis the target has. Properties of MotionStateBase that are not axes are left unchanged.
        /// </summary>
        private static Action<MotionStateBase, IMotionState> BuildCopyDelegate()
        {
            var targetParam = Expression.Parameter(typeof(MotionStateBase), "target");
            var sourceParam = Expression.Parameter(typeof(IMotionState), "source");
            var assignments = new List<Expression>();

            foreach (var kvp in AxisAccessors)
            {
                var prop = kvp.Key.ToString();
                var propA = typeof(IMotionState).GetProperty(prop);
                var propB = typeof(MotionStateBase).GetProperty(prop);
                if (propA == null || propB == null)
                    throw new InvalidOperationException($"Property '{prop}' not found.");

                var sourceAccess = Expression.Property(sourceParam, propA);
                var targetAccess = Expression.Property(targetParam, propB);
                var assign = Expression.Assign(targetAccess, sourceAccess);
                assignments.Add(assign);
            }

            var block = Expression.Block(assignments);
            var lambda = Expression.Lambda<Action<MotionStateBase, IMotionState>>(block, targetParam, sourceParam);
            return lambda.Compile();
        }
    }
