// Tells UpdateAvailableDetector when the service worker (if the host registers one) finds a new version.
export function watch(detector) {
    navigator.serviceWorker?.getRegistration().then(registration =>
        registration?.addEventListener('updatefound', () => detector.invokeMethodAsync('UpdateAvailable')));
}

export function reload() {
    location.reload();
}
