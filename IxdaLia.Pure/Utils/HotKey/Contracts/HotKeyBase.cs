/*
 * Holds the editable state of one hot key (three modifier flags, a trigger key and a usable flag)
 * and drives registration through a snapshot. Property setters also raise notifications for the
 * values computed from them. Submit compares the current ToString() text with the text saved at
 * the last successful register or unregister. When they differ, it calls TryRegister or
 * TryUnRegister, whose virtual Internal hooks do the real work in derived classes. Success saves a
 * new snapshot through SetBack; failure rolls back through GoBack and leaves IsUsable false.
 */
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

namespace IxdaLia.Pure.Utils.HotKey.Contracts
{
    /// <summary>
    /// 表示<see cref="IHotKey{EK, MK}"/>的基类，用于实现处理注册和取消注册热键相关的公共业务逻辑。
    /// </summary>
    /// <typeparam name="EK">表示用于触发的按键的枚举类型。</typeparam>
    /// <typeparam name="MK">表示用作修饰使用的按键的枚举类型。</typeparam>
    [DebuggerDisplay("{" + nameof(ToString) + "(),nq}")]
    public abstract class HotKeyBase<EK, MK> : NotifyBase, IHotKey<EK, MK>
        where EK : Enum
        where MK : Enum
    {
        /// <summary>
        /// Defaults captured at construction: Reset reapplies them, and GoBack uses them when no
        /// snapshot exists yet. A derived constructor that uses the parameterless base constructor
        /// must set them itself.
        /// </summary>
        protected bool _defaultSelectCtrl;
        protected bool _defaultSelectShift;
        protected bool _defaultSelectAlt;
        protected EK _defaultSelectdKey;
        protected bool _defaultUsable;

        /// <summary>
        /// Assigned only through the Name property, which rejects null; the parameterless
        /// constructor leaves it for the derived class to set.
        /// </summary>
        string _name = null!;
        bool _isUsable;
        protected bool _isSelectCtrl;
        protected bool _isSelectShift;
        protected bool _isSelectAlt;
        EK _selectedKey;
        /// <summary>
        /// Snapshot of the last successful register or unregister, written only by SetBack;
        /// _lastUsable is false before the first snapshot.
        /// </summary>
        bool _lastSelectCtrl;
        bool _lastSelectShift;
        bool _lastSelectAlt;
        EK _lastSelectedKey;
        protected bool _lastUsable;
        /// <summary>
        /// Null until the first SetBack, so HasChanged is true for every new instance.
        /// </summary>
        string? _lastKeys;

        /// <summary>
        /// 初始化<see cref="HotKeyBase{EK, MK}"/>类的新实例。
        /// </summary>
        protected HotKeyBase() : base(false)
        {
        }

        /// <summary>
        /// 通过其他参数来初始化<see cref="HotKeyBase{EK, MK}"/>类的新实例。
        /// </summary>
        protected HotKeyBase(string name, bool defaultSelectCtrl, bool defaultSelectShift, bool defaultSelectAlt, EK defaultSelectdKey, bool defaultUsable = true)
            : base(false)
        {
            // Values go through the setters rather than the fields, so construction raises the
            // same notifications and UsableChanged path as later edits.
            Name = name;

            IsSelectCtrl = _defaultSelectCtrl = defaultSelectCtrl;

            IsSelectShift = _defaultSelectShift = defaultSelectShift;

            IsSelectAlt = _defaultSelectAlt = defaultSelectAlt;

            SelectedKey = _defaultSelectdKey = defaultSelectdKey;

            IsUsable = _defaultUsable = defaultUsable;
        }

        /// <summary>
        /// 热键名称。
        /// </summary>
        public string Name
        {
            get => _name;
            protected set => _name = value.AssertNotNull(nameof(Name));
        }

        /// <summary>
        /// 指示这个热键是否被选中使用。
        /// </summary>
        public bool IsUsable
        {
            get => _isUsable;
            set
            {
                // UsableChanged runs only when SetProperty reports a change, so assigning the
                // current value again triggers nothing extra.
                if (SetProperty(ref _isUsable, value, nameof(IsUsable)))
                {
                    UsableChanged(value);
                }
            }
        }

        /// <summary>
        /// 指示<see cref="IsUsable"/>的值发生了改变，可重写此方法来拓展属性设置后可能需要进行的附加操作。
        /// </summary>
        /// <param name="newValue">当前<see cref="IsUsable"/>的新值。</param>
        protected virtual void UsableChanged(bool newValue)
        {
        }

        /// <summary>
        /// 指示是否选择了Ctrl修饰键。
        /// </summary>
        public bool IsSelectCtrl
        {
            get => _isSelectCtrl;
            set
            {
                if (SetProperty(ref _isSelectCtrl, value, nameof(IsSelectCtrl)))
                {
                    // ModifierKey, CombineKeys and ToolTip are all computed from the modifier
                    // flags, so each flag setter re-announces them.
                    RaisePropertyChanged(nameof(ModifierKey));
                    RaisePropertyChanged(nameof(CombineKeys));
                    RaisePropertyChanged(nameof(ToolTip));
                }
            }
        }

        /// <summary>
        /// 指示是否选择了Shift修饰键。
        /// </summary>
        public bool IsSelectShift
        {
            get => _isSelectShift;
            set
            {
                if (SetProperty(ref _isSelectShift, value, nameof(IsSelectShift)))
                {
                    RaisePropertyChanged(nameof(ModifierKey));
                    RaisePropertyChanged(nameof(CombineKeys));
                    RaisePropertyChanged(nameof(ToolTip));
                }
            }
        }

        /// <summary>
        /// 指示是否选择了Alt修饰键。
        /// </summary>
        public bool IsSelectAlt
        {
            get => _isSelectAlt;
            set
            {
                if (SetProperty(ref _isSelectAlt, value, nameof(IsSelectAlt)))
                {
                    RaisePropertyChanged(nameof(ModifierKey));
                    RaisePropertyChanged(nameof(CombineKeys));
                    RaisePropertyChanged(nameof(ToolTip));
                }
            }
        }

        /// <summary>
        /// 当前选中的触发按键，它是一个<typeparamref name="EK"/>实例。
        /// </summary>
        public EK SelectedKey
        {
            get => _selectedKey;
            set
            {
                if (SetProperty(ref _selectedKey, value, nameof(SelectedKey)))
                {
                    // The trigger key does not feed ModifierKey, so only CombineKeys and ToolTip
                    // are re-announced.
                    RaisePropertyChanged(nameof(CombineKeys));
                    RaisePropertyChanged(nameof(ToolTip));
                }
            }
        }

        /// <summary>
        /// 返回修饰按键<typeparamref name="MK"/>。
        /// </summary>
        public abstract MK ModifierKey { get; }

        /// <summary>
        /// 指示此热键的当前状态于上一状态之间是否已发生变化。
        /// </summary>
        public bool HasChanged => ToString() != _lastKeys;

        /// <summary>
        /// Records the current state as the rollback point. Because ToString() includes IsUsable, a
        /// later change to only the usable flag also makes HasChanged true.
        /// </summary>
        void SetBack()
        {
            _lastSelectCtrl = IsSelectCtrl;
            _lastSelectShift = IsSelectShift;
            _lastSelectAlt = IsSelectAlt;
            _lastSelectedKey = SelectedKey;
            _lastUsable = IsUsable;
            Interlocked.Exchange(ref _lastKeys, ToString());
        }

        /// <summary>
        /// 将<see cref="IHotKey{EK, MK}"/>的属性恢复至上一个状态，若尚无上一个状态则恢复为默认值并将<see cref="IsUsable"/>置为<see langword="false"/>。
        /// </summary>
        public void GoBack()
        {
            // Only properties are restored here; no registration is made or released, so the
            // Internal hooks are not called.
            if (_lastKeys.IsNotNullAnd(null))
            {
                IsSelectCtrl = _lastSelectCtrl;
                IsSelectShift = _lastSelectShift;
                IsSelectAlt = _lastSelectAlt;
                SelectedKey = _lastSelectedKey;
                IsUsable = _lastUsable;
            }
            else
            {
                IsSelectCtrl = _defaultSelectCtrl;
                IsSelectShift = _defaultSelectShift;
                IsSelectAlt = _defaultSelectAlt;
                SelectedKey = _defaultSelectdKey;
                IsUsable = false;
            }
        }

        /// <summary>
        /// 将热键的属性恢复至默认值并提交。
        /// </summary>
        /// <returns><see cref="Submit"/>的返回值。</returns>
        public bool Reset()
        {
            // Defaults are assigned before Submit so that HasChanged compares them with the
            // snapshot; if they match it, Submit returns true without registering anything.
            IsSelectCtrl = _defaultSelectCtrl;
            IsSelectShift = _defaultSelectShift;
            IsSelectAlt = _defaultSelectAlt;
            SelectedKey = _defaultSelectdKey;
            IsUsable = _defaultUsable;

            return Submit();
        }

        /// <summary>
        /// 将此热键的状态提交至系统并根据其状态相应注册一个监听热键、或取消注册此热键。
        /// </summary>
        /// <returns>如果操作未发生异常则返回<see langword="true"/>，否则返回<see langword="false"/>。</returns>
        public bool Submit()
        {
            // Example: a key registered as Control+X and edited to Control+Y differs from the
            // snapshot text, so it is registered again; if it is edited back to Control+X before
            // submitting, this returns true with no call.
            if (!HasChanged)
            {
                return true;
            }

            if (IsUsable)
            {
                return TryRegister();
            }

            return TryUnRegister();
        }

        /// <summary>
        /// 注册此热键，当<see cref="IsUsable"/>为<see langword="true"/>且<see cref="HasChanged"/>为<see langword="true"/>时可操作，否则直接返回<see langword="true"/>。
        /// </summary>
        /// <returns>如果操作未发生异常则返回<see langword="true"/>，否则返回<see langword="false"/>。</returns>
        public bool TryRegister()
        {
            // Repeats Submit's checks because this method is public and can be called on its own.
            if (!IsUsable || !HasChanged)
            {
                return true;
            }

            if (TryRegisterInternal())
            {
                SetBack();
                // Assigning true yields true and normally changes nothing, since IsUsable already
                // passed the check above.
                return IsUsable = true;
            }

            // GoBack may restore IsUsable to true from the snapshot; the assignment that follows
            // overrides it, so a failed registration ends unusable and returns false.
            GoBack();
            return IsUsable = false;
        }

        /// <summary>
        /// 实现注册热键的内部逻辑公共方法，可重写此方法来定制注册方法时的行为。
        /// </summary>
        /// <returns>如果此方法操作成功则返回 <see langword="true"/>，否则返回 <see langword="false"/>。</returns>
        protected virtual bool TryRegisterInternal()
        {
            // The base version accepts every registration; GlobalHotKey overrides it with the
            // user32 call.
            return true;
        }

        /// <summary>
        /// 取消当前热键的注册状态，当<see cref="IsUsable"/>为<see langword="true"/>或与上一次提交时的值相同时不进行任何操作。
        /// </summary>
        /// <returns>如果操作未发生异常则返回<see langword="true"/>，否则返回<see langword="false"/>。</returns>
        public bool TryUnRegister()
        {
            // Example: a key that was never registered and is unusable has IsUsable equal to the
            // initial _lastUsable of false, so it returns true here without calling
            // TryUnRegisterInternal.
            if (IsUsable || IsUsable == _lastUsable)
            {
                return true;
            }

            if (TryUnRegisterInternal())
            {
                // IsUsable is already false here; SetBack then records the unregistered state as
                // the new snapshot.
                IsUsable = false;
                SetBack();
                return true;
            }

            // A failed unregister rolls back the same way as a failed register and returns false.
            GoBack();
            return IsUsable = false;
        }

        /// <summary>
        /// 实现取消注册热键的内部逻辑公共方法，可重写此方法来定制注册方法时的行为。
        /// </summary>
        /// <returns>如果此方法操作成功则返回 <see langword="true"/>，否则返回 <see langword="false"/>。</returns>
        protected virtual bool TryUnRegisterInternal()
        {
            return true;
        }

        /// <summary>
        /// 返回文本来将组合的Control+Key样式的文本。
        /// </summary>
        public virtual string CombineKeys
        {
            get
            {
                // Modifiers are written in the fixed order Control, Shift, Alt; for example, Ctrl
                // and Alt with key X give Control+Alt+X, and no modifiers give just X. The key is
                // appended through its enum ToString(), so an undefined value prints as a number.
                var sb = new StringBuilder(32);

                if (IsSelectCtrl)
                {
                    sb.Append("Control+");
                }

                if (IsSelectShift)
                {
                    sb.Append("Shift+");
                }

                if (IsSelectAlt)
                {
                    sb.Append("Alt+");
                }

                sb.Append(SelectedKey);

                return sb.ToString();
            }
        }

        /// <summary>
        /// 返回热键组合提示信息。
        /// </summary>
        public virtual string ToolTip => Name + "(" + CombineKeys + ")";

        /// <summary>
        /// 返回一个表示当前<see cref="HotKeyBase{EK, MK}"/>实例的文本。
        /// </summary>
        /// <returns>一个表示当前<see cref="HotKeyBase{EK, MK}"/>的字符串。</returns>
        public override string ToString()
        {
            // The text has the form Name (CombineKeys+IsUsable), e.g. Save (Control+S+True). The
            // same text serves as the HasChanged snapshot and as the stored config value that
            // GlobalHotKey parses back.
            var sb = new StringBuilder(Name.Length + CombineKeys.Length + 4);
            sb.Append(Name);
            sb.Append(" (");
            sb.Append(CombineKeys);
            sb.Append('+');
            sb.Append(IsUsable);
            sb.Append(')');

            return sb.ToString();
        }

        /// <summary>
        /// Equality is by name alone, ignoring case under the current culture; modifiers, key and
        /// usable flag are not compared.
        /// </summary>
        public virtual bool Equals(IHotKey<EK, MK>? other)
            => Name.EqualsIgnoreCase(other!.Name, StringComparison.CurrentCultureIgnoreCase);

        /// <summary>
        /// Applies the same name-only rule to two given hot keys.
        /// </summary>
        public virtual bool Equals(IHotKey<EK, MK>? x, IHotKey<EK, MK>? y)
            => x!.Name.EqualsIgnoreCase(y!.Name, StringComparison.CurrentCultureIgnoreCase);

        /// <summary>
        /// Hashes the name without regard to case, as Equals compares it.
        /// </summary>
        public virtual int GetHashCode(IHotKey<EK, MK> obj) => StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
    }
}
