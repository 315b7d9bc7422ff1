/*
 * Keeps an observable list of setting profile display objects and merges each item's
 * property-change notifications into one stream of item and property-name pairs. Each add
 * subscribes to the item's PropertyChangedObservable and stores that subscription in a dictionary
 * keyed by the item. Removing, clearing or disposing disposes those subscriptions and drops the
 * list entries. Consumers read items through List and listen through
 * ItemPropertyChangedObservable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Subjects;
using MassDeploymentTool.Extensions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace MassDeploymentTool.ViewModels;

public class SettingProfileDispObjectCollection : IDisposable
{
    /// <summary>
    /// Mutable backing store that only this class changes; callers see it through the read-only
    /// List wrapper.
    /// </summary>
    private ReactiveCollection<SettingProfileDispObj> _List { get; } =
        new ReactiveCollection<SettingProfileDispObj>();
    
    /// <summary>
    /// Carries forwarded notifications from every tracked item. It is exposed only as an
    /// IObservable, so outside code cannot push values into it.
    /// </summary>
    private Subject<ChangedProperySettingProfileDispObjInfo>
        ItemPropertyChangedSubject { get; } =
        new Subject<ChangedProperySettingProfileDispObjInfo>();

    /// <summary>
    /// Holds one subscription per added item, so removing that item can stop its forwarding.
    /// </summary>
    private Dictionary<SettingProfileDispObj, IDisposable>
        DisposableDictionary { get; } = new();
    
    public SettingProfileDispObjectCollection()
    {
        // The wrapper is a live view of _List, so later adds and removes show up in List without
        // reassigning it.
        this.List = new ReadOnlyObservableCollection<SettingProfileDispObj>(_List);
    }

    public void AddSettingProfileDispObj(SettingProfileDispObj settingProfileDispObj)
    {
        if (settingProfileDispObj is null)
        {
            throw new ArgumentNullException(nameof(settingProfileDispObj));
        }

        var disposableObj = settingProfileDispObj.PropertyChangedObservable.Subscribe(
            propertyName =>
            {
                this.ItemPropertyChangedSubject.OnNext(
                    new(settingProfileDispObj, propertyName));
            });
        
        // Dictionary.Add throws ArgumentException if the same item is added twice, and this
        // happens before the list is changed.
        DisposableDictionary.Add(settingProfileDispObj, disposableObj);
        
        this._List.Add(settingProfileDispObj);
    }
    
    public void AddSettingProfileDispObjOnScheduler(SettingProfileDispObj settingProfileDispObj)
    {
        if (settingProfileDispObj is null)
        {
            throw new ArgumentNullException(nameof(settingProfileDispObj));
        }
        
        var disposableObj = settingProfileDispObj.PropertyChangedObservable.Subscribe(
            propertyName =>
            {
                this.ItemPropertyChangedSubject.OnNext(
                    new(settingProfileDispObj, propertyName));
            });
        
        DisposableDictionary.Add(settingProfileDispObj, disposableObj);

        // The subscription is registered at once, but the insertion is handed to the collection's
        // scheduler, so List may show the item later.
        this._List.AddOnScheduler(settingProfileDispObj);
    }

    public void RemoveSettingProfileDispObj(
        SettingProfileDispObj settingProfileDispObj)
    {
        // An item not found in the dictionary is still removed from the list if it is there.
        if (this.DisposableDictionary.ContainsKey(settingProfileDispObj))
        {
            this.DisposableDictionary[settingProfileDispObj].Dispose();
            this.DisposableDictionary.Remove(settingProfileDispObj);
        }
        
        this._List.Remove(settingProfileDispObj);
    }

    public void RemoveAllSettingProfileDispObj(
        Func<SettingProfileDispObj,bool> condition)
    {
        // Matching subscriptions are disposed first and the list is only changed afterwards, so
        // this enumeration is not disturbed.
        foreach (var settingProfileDispObj in this.List.Where(condition))
        {
            if (this.DisposableDictionary.ContainsKey(settingProfileDispObj))
            {
                this.DisposableDictionary[settingProfileDispObj].Dispose();
                this.DisposableDictionary.Remove(settingProfileDispObj);
            }
        }
        
        this._List.RemoveAll(condition);
    }

    public void ClearProfileDispObj()
    {
        // Includes items whose scheduled add has not reached the list yet.
        foreach (var settingProfileDispObj in this.DisposableDictionary.Keys)
        {
            this.DisposableDictionary[settingProfileDispObj].Dispose();
        }
        
        this.DisposableDictionary.Clear();
        
        this._List.Clear();
    }

    public ReadOnlyObservableCollection<SettingProfileDispObj>
        List { get; } = null!;
    
    public IObservable<ChangedProperySettingProfileDispObjInfo>
        ItemPropertyChangedObservable => this.ItemPropertyChangedSubject;

    #region IDisposable Support
    private bool disposedValue = false; // 重複する呼び出しを検出するには

    /// <summary>
    /// Cleanup runs once; later calls see disposedValue set and do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            // Item subscriptions in the map are disposed here before the stream is closed.
            if (disposing)
            {
                foreach (var disposableObj in DisposableDictionary.Values)
                {
                    disposableObj.Dispose();
                }

                DisposableDictionary.Clear();
                _List.Dispose();
                ItemPropertyChangedSubject.Dispose();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
}

/// <summary>
/// Pairs the item that raised a change with the property name it reported; one is created for each
/// forwarded notification.
/// </summary>
public class ChangedProperySettingProfileDispObjInfo
{
    public SettingProfileDispObj SettingProfileDispObj { get; }
    public string ChangedProperyName { get; }

    public ChangedProperySettingProfileDispObjInfo(
        SettingProfileDispObj settingProfileDispObj , string changedProperyName)
    {
        SettingProfileDispObj = settingProfileDispObj;
        ChangedProperyName = changedProperyName;
    }
}
