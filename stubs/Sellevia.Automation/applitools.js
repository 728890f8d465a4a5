// Stand-in for the Eyes SDK browser extension: keeps what the add-in sends and answers as the extension does,
// with no Eyes server behind it.
var __applitools = {
    openEyes: function (options) {
        __applitools.options = options;
        __applitools.checks = [];
        __applitools.eyes = {
            check: function (settings) {
                __applitools.checks.push(settings.settings);
                return Promise.resolve();
            },
            // One test result per browsersInfo entry, in order.
            close: function () {
                var config = options.config;
                return Promise.resolve(config.browsersInfo.map(function (browser, index) {
                    return { url: config.serverUrl + '/app/test-results/' + encodeURIComponent(config.appName) + '/' + encodeURIComponent(config.testName) + '/' + (index + 1) };
                }));
            }
        };
        return Promise.resolve();
    }
};
